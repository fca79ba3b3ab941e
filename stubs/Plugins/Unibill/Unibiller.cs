// Stand-in of the Unibill billing plugin (see README): its Unibiller, written from src's callers (UICommon). There
// is no store: nothing is ever bought, so the game sees every item unpaid.
using UnityEngine;

/// <summary>
/// The store front; only the account picker is called, and the stand-in has no accounts to pick from.
/// </summary>
public static class Unibiller
{
	/// <summary>
	/// How many times the account picker was asked for.
	/// </summary>
	public static int AccountPickerRequests { get; private set; }

	public static void showAccountPicker()
	{
		++AccountPickerRequests;
		Debug.Log("Unibiller stand-in: no store accounts to pick from");
	}
}
