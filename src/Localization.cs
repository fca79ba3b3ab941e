using System.Collections;
using VGLocalization;

/// <summary>
/// Loads the text tables through VGLocalization.LocalizationManager in the device language and
/// hands out texts by key. The pre table serves the start-up, download and error popups before
/// login; the main table replaces it once the game data is reachable (from a DLC bundle when one
/// carries the main container).
/// </summary>
public class Localization
{
	/// <summary>
	/// ObjectContainer prefabs in Resources (or DLC) holding the "Languages/..." TextAssets.
	/// </summary>
	const string PreLanguageContainer = "PreLanguageContainer";
	const string MainLanguageContainer = "LanguageContainer";

	static Localization s_Instance = new Localization();

	public static Localization instance
	{
		get { return s_Instance; }
	}

	/// <summary>
	/// Yield on it in a coroutine; it ends when the pre table has been read.
	/// </summary>
	public IEnumerator LoadPreLocalisation()
	{
		bool finished = false;
		LocalizationManager.instance.InitLanguage(PreLanguageContainer, delegate { finished = true; });

		while(!finished)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Yield on it in a coroutine; it ends when the main table has replaced the pre table.
	/// </summary>
	public IEnumerator LoadMainLocalisation()
	{
		bool finished = false;
		LocalizationManager.instance.SelectLanguage(MainLanguageContainer, LocalizationManager.GetSystemLanguage(), delegate { finished = true; });

		while(!finished)
		{
			yield return null;
		}
	}

	/// <summary>
	/// The text of a key in the loaded table; a key starting with "$" is literal text.
	/// </summary>
	public static string Localize(string a_Key)
	{
		return new LocalizedText(a_Key).ToString();
	}
}
