/*
 * On press, moves m_Target to the mouse position as converted to world space by the UI camera,
 * after first raising it by m_YOffset screen pixels.
 */
using UnityEngine;

public sealed class OnEnableSetAtMouse : MonoBehaviour
{
	private Transform m_Transform;
	
	public float m_YOffset;
	
	public Transform m_Target;
	
	private void Init ()
	{
		if (UICamera.mainCamera != null)
		{
			Vector3 pos = Input.mousePosition;
			pos.z = 0.0f;
			pos.y += this.m_YOffset;
			
			pos = UICamera.mainCamera.ScreenToWorldPoint(pos);

			this.m_Target.position = pos;
		}
	}
	
	private void OnPress(bool pressed)
	{
		if (pressed)
		{
			Init();
		}
	}
}
