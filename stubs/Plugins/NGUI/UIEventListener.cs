// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>Hands the OnClick and OnPress messages that reach its object on to delegates.</summary>
public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject a_Go);
	public delegate void BoolDelegate(GameObject a_Go, bool a_State);

	public VoidDelegate onClick;
	public BoolDelegate onPress;

	/// <summary>The object's listener, added when it has none.</summary>
	public static UIEventListener Get(GameObject a_Go)
	{
		UIEventListener listener = a_Go.GetComponent<UIEventListener>();
		if (listener == null)
		{
			listener = a_Go.AddComponent<UIEventListener>();
		}
		return listener;
	}

	private void OnClick()
	{
		if (onClick != null)
		{
			onClick(gameObject);
		}
	}

	private void OnPress(bool a_IsPressed)
	{
		if (onPress != null)
		{
			onPress(gameObject, a_IsPressed);
		}
	}
}
