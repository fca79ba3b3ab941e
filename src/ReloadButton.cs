using UnityEngine;

/// <summary>
/// Draws a top-left button that reloads the currently loaded scene.
/// </summary>
public sealed class ReloadButton : MonoBehaviour {

	void OnGUI () {
		if (GUI.Button (new Rect(0f, 0f, 75f, 40f), "Reload"))
		{
			Application.LoadLevel (Application.loadedLevel);
		}
	}
}
