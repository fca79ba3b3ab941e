// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks a camera that draws UI and receives its input. The stand-in has no input of its own to send; it finds
/// the UI cameras and casts rays through them.
/// </summary>
public class UICamera : MonoBehaviour
{
	private static readonly List<UICamera> s_List = new List<UICamera>();

	private Camera m_Camera;

	public Camera cachedCamera
	{
		get
		{
			if (m_Camera == null)
			{
				m_Camera = GetComponent<Camera>();
			}
			return m_Camera;
		}
	}

	/// <summary>The camera of the first UI camera, or null.</summary>
	public static Camera mainCamera
	{
		get
		{
			foreach (UICamera uiCamera in s_List)
			{
				if (uiCamera != null)
				{
					return uiCamera.cachedCamera;
				}
			}
			return null;
		}
	}

	/// <summary>The UI camera that draws a_Layer, or null.</summary>
	public static UICamera FindCameraForLayer(int a_Layer)
	{
		int mask = 1 << a_Layer;
		foreach (UICamera uiCamera in s_List)
		{
			if (uiCamera != null && uiCamera.cachedCamera != null && (uiCamera.cachedCamera.cullingMask & mask) != 0)
			{
				return uiCamera;
			}
		}
		return null;
	}

	/// <summary>Casts a ray from screen point a_InPos through each active UI camera onto the layers it draws.</summary>
	public static bool Raycast(Vector3 a_InPos, ref RaycastHit a_Hit)
	{
		foreach (UICamera uiCamera in s_List)
		{
			if (uiCamera == null || !uiCamera.enabled || !uiCamera.gameObject.activeInHierarchy || uiCamera.cachedCamera == null)
			{
				continue;
			}
			Camera cam = uiCamera.cachedCamera;
			Ray ray = cam.ScreenPointToRay(a_InPos);
			if (Physics.Raycast(ray, out a_Hit, float.PositiveInfinity, cam.cullingMask))
			{
				return true;
			}
		}
		return false;
	}

	private void Awake()
	{
		s_List.Add(this);
	}

	private void OnDestroy()
	{
		s_List.Remove(this);
	}
}
