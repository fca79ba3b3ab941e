using System;
using UnityEngine;

/// <summary>
/// A button in the 3D world (a collider on the InGameGUI layer); InputManager calls OnClicked when it
/// is tapped.
/// </summary>
public class InWorldButton : MonoBehaviour
{
	public event Action OnButtonClicked;

	public void OnClicked()
	{
		if (OnButtonClicked != null)
		{
			OnButtonClicked();
		}
	}
}
