/*
 * On each enable, adds a random 0 to 360 degree yaw when m_Rotate is set.
 */
using UnityEngine;

public class EffectRandomRotation : MonoBehaviour
{
	[SerializeField]
	private bool m_Rotate = true;

	private void OnEnable()
	{
		if (m_Rotate)
		{
			float angle = Random.Range(0f, 360f);
			transform.Rotate(0, angle, 0);
		}
	}
}
