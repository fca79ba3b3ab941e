// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>Groups the widgets below it (NGUI draws them together; the stand-in draws nothing).</summary>
public class UIPanel : MonoBehaviour
{
	private Transform m_CachedTransform;

	public Transform cachedTransform
	{
		get
		{
			if (m_CachedTransform == null)
			{
				m_CachedTransform = transform;
			}
			return m_CachedTransform;
		}
	}
}
