/*
 * Moves this object every frame to the world point under the mouse, as seen by the camera tagged
 * as the main UI camera, which is looked up once in Start.
 */
using UnityEngine;

public sealed class FollowUICameraMousePosition : MonoBehaviour
{
	Camera m_UICamera;
	Transform m_Transform;

	void Start()
	{
		GameObject mainUICameraGameObject = GameObject.FindGameObjectWithTag(Layers.GetTagName(Layers.TagName.MainUICamera));
		if(!(bool)mainUICameraGameObject)
		{
			Debug.LogError("Unable to find main UI camera");
		}
		else
		{
			m_UICamera = mainUICameraGameObject.GetComponent<Camera>();
		}

		m_Transform = transform;
	}

	void Update()
	{
		m_Transform.position = m_UICamera.ScreenToWorldPoint(Input.mousePosition);
	}
}
