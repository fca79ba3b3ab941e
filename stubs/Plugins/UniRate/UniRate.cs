// Stand-in of the UniRate plugin (see README): its UniRate, written from src's callers (ScoreScreen). It shows no
// dialog; the player's answers stay as they are until set.
using UnityEngine;

/// <summary>
/// The app-rating prompt: what the player answered so far.
/// </summary>
public class UniRate
{
	private static UniRate s_Instance;

	public static UniRate Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = new UniRate();
			}
			return s_Instance;
		}
	}

	public bool ratedAnyVersion { get; set; }

	public bool declinedAnyVersion { get; set; }

	public bool waitingByRemindLater { get; set; }

	public float leftRemindDays { get; set; }

	public void ShowPrompt()
	{
		Debug.Log("UniRate stand-in: rating prompt shown");
	}
}
