/*
 * Tags a GameObject with a surface type set in the Inspector and exposes it read-only; if the
 * field is never set it reads as UNDEFINED.
 */
using UnityEngine;

public sealed class Surface : MonoBehaviour
{
    public enum ESurfaceType
    {
        UNDEFINED,
        FLESH,
        HARD,
        SHIELD
    }

    [SerializeField]
    private ESurfaceType m_SurfaceType;

	public ESurfaceType SurfaceType
	{
		get { return m_SurfaceType; }
	}
}
