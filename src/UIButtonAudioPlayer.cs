using UnityEngine;

/// <summary>
/// A very simple script that will play specifed audio when a UIButton is pressed.
/// simply attach to a UIButton object, to make it playaudio when pressed.
/// </summary>
public class UIButtonAudioPlayer : MonoBehaviour 
{	
	[SerializeField]
	private string m_AudioItemName;

	/// <summary>
	/// called whenever the UIButton is pressed or released
	/// </summary>
	/// <param name="isPressed"></param>
    private void OnPress(bool isPressed)
	{
        // Press messages can still arrive while the script is disabled, so it checks enabled
        // itself.
        if (this.enabled == false)
            return;

		// Only the press plays the sound, not the release.
		if (isPressed)
		{
			AudioController.Play(m_AudioItemName);
		}
	}

	/// <summary>
	/// Simulates a press so scripted tutorial steps play the same sound.
	/// </summary>
	public void TutorialPress()
	{
		this.OnPress(true);
	}
}
