using System.Collections;
using UnityEngine;
using VGLocalization;
using Xunit;

/// <summary>
/// The pre and main text tables loaded as StartupScreen loads them (coroutines through
/// Localization.instance), labels that follow the table, placeholders filled through
/// UILocalize.ReplacekeyWithString, and "$" keys shown as literal text.
/// </summary>
public class LocalisationTests : GameTestBase
{
	private string m_PreContainer;
	private string m_PreText;
	private bool m_Loaded;

	public LocalisationTests()
	{
		AddDLCManager();
		LocalizationManager.ResetState();
	}

	private IEnumerator LoadTables()
	{
		yield return Localization.instance.LoadPreLocalisation();
		m_PreContainer = LocalizationManager.instance.GetContainerName();
		m_PreText = Localization.Localize("Label_Error_LoginFailedBecauseOfBan");
		yield return Localization.instance.LoadMainLocalisation();
		m_Loaded = true;
	}

	private static UILabel CreateLabel(string a_Key)
	{
		UILabel label = new GameObject("Label").AddComponent<UILabel>();
		label.localize.key = a_Key;
		return label;
	}

	[Fact]
	public void LabelsShowTheLoadedTableWithTheirPlaceholdersFilled()
	{
		UILabel stage = CreateLabel("Label_BossStage");
		Assert.Equal(string.Empty, stage.text);

		CoroutineExecutor.Get().StartCoroutine(LoadTables());
		RunUntil(() => m_Loaded);

		Assert.Equal("PreLanguageContainer", m_PreContainer);
		Assert.Equal("This account has been banned.", m_PreText);
		Assert.Equal("LanguageContainer", LocalizationManager.instance.GetContainerName());
		Assert.Equal(LanguageCode.EN, LocalizationManager.instance.GetLanguage());
		Assert.Equal("Retry", Localization.Localize("Button_Retry"));
		// A label made before the load picks up the main table on its next frame.
		Engine.Tick();
		Assert.Equal("Stage {BossStage}", stage.text);
		stage.localize.ReplacekeyWithString("Replace_BossStage", "3");
		Assert.Equal("Stage 3", stage.text);
		stage.localize.ReplacekeyWithString("Replace_BossStage", "4");
		Assert.Equal("Stage 4", stage.text);

		Assert.Equal("Total: 5", CreateLabel("$Total: 5").text);
		Assert.Equal("5", CreateLabel("$$5").text);
		Assert.Equal(string.Empty, CreateLabel("Label_NoSuchKey").text);
	}
}
