using UnityEngine;

/// <summary>
/// A piece of UI on a UI panel that stays over a structure in the world: each frame it is placed
/// at the structure's viewport position (seen by the main camera) plus a world-space offset.
/// </summary>
public class ContextUI : MonoBehaviour
{
	[SerializeField]
	protected Vector3 m_WorldSpaceOffset;

	private GameObject m_GameObject;
	private Transform m_Transform;

	private UIPanel m_Panel;
	private Structure m_Target;

	public GameObject CachedGameObject { get { return m_GameObject; } }
	public Transform CachedTransform { get { return m_Transform; } }

	public virtual void Awake()
	{
		m_GameObject = gameObject;
		m_Transform = transform;
	}

	/// <summary>
	/// Sets the panel and the structure to follow. With a_Track this overlay stands alone and moves
	/// under the panel; without, it stays under its owner (a composite placed on the panel).
	/// </summary>
	public void Init(UIPanel a_Panel, Structure a_Target, bool a_Track)
	{
		m_Panel = a_Panel;
		m_Target = a_Target;

		if (a_Track)
		{
			CachedTransform.parent = a_Panel.cachedTransform;
			CachedTransform.localRotation = Quaternion.identity;
			CachedTransform.localScale = Vector3.one;
		}
	}

	public void Show()
	{
		CachedGameObject.SetActive(true);
		UpdatePosition();
	}

	public void Hide()
	{
		CachedGameObject.SetActive(false);
	}

	protected virtual Vector3 GetWorldSpaceOffset()
	{
		return m_WorldSpaceOffset;
	}

	/// <summary>
	/// Puts this overlay where the UI camera sees the target's viewport position, on the panel's
	/// plane. Does nothing until it has a target and both cameras exist.
	/// </summary>
	public void UpdatePosition()
	{
		if (m_Target == null || m_Panel == null)
		{
			return;
		}

		Camera worldCamera = Camera.main;
		UICamera uiCamera = UICamera.FindCameraForLayer(m_Panel.gameObject.layer);
		if (worldCamera == null || uiCamera == null)
		{
			return;
		}

		Vector2 viewportPosition = m_Target.GetContextUIViewportPosition(worldCamera, GetWorldSpaceOffset());
		CachedTransform.position = uiCamera.cachedCamera.ViewportToWorldPoint(new Vector3(viewportPosition.x, viewportPosition.y, 0.0f));

		Vector3 localPosition = CachedTransform.localPosition;
		localPosition.z = 0.0f;
		CachedTransform.localPosition = localPosition;
	}

	/// <summary>Follows the target after the camera has moved this frame.</summary>
	void LateUpdate()
	{
		UpdatePosition();
	}
}
