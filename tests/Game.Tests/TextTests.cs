/*
 * Checks text helpers and label styles. Name validation comes in two forms. Per keystroke, it
 * returns the accepted character or '\0' with the reason for the text as it ends up; for a whole
 * name, it returns the reason alone. Formatting helpers are checked with localized texts loaded.
 * Style presets are added as components to labels, one in a built scene and all of them through
 * reflection.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Format and validate text (UICommon's name checks and label helpers, DistrictHelper, ServerDataUtils) and
/// label style presets (ElementStyle/LS_* through UICommon.UpdateColor, fonts from "UI/Fonts/name").
/// </summary>
public class TextTests : UiTestBase
{
	[Fact]
	public void NameEntryKeepsToTheGameValuesLimitsAndCharacters()
	{
		Player player = LogInOffline();
		string max = new string('a', GameData.GameValues.PlayerNameLengthMax);
		UICommon.EUsernameIncompatibility reason;

		// "a" plus 'b' is accepted but gives "ab", still too short; "ab" plus 'c' gives "abc",
		// which passes.
		Assert.Equal('b', UICommon.ValidateGunstormUsername(player.Name, "a", 'b', out reason));
		Assert.Equal(UICommon.EUsernameIncompatibility.TooShort, reason);
		Assert.Equal('c', UICommon.ValidateGunstormUsername(player.Name, "ab", 'c', out reason));
		Assert.Equal(UICommon.EUsernameIncompatibility.Valid, reason);
		// Not an allowed character: refused, the reason is that of the text as it stays.
		Assert.Equal('\0', UICommon.ValidateGunstormUsername(player.Name, "abc", ' ', out reason));
		Assert.Equal(UICommon.EUsernameIncompatibility.Valid, reason);
		// One over the maximum: refused, while the text so far stays valid.
		Assert.Equal('\0', UICommon.ValidateGunstormUsername(player.Name, max, 'x', out reason));
		Assert.Equal(UICommon.EUsernameIncompatibility.Valid, reason);
		// Backspace passes and shortens the text checked.
		Assert.Equal('\b', UICommon.ValidateGunstormUsername(player.Name, "abc", '\b', out reason));
		Assert.Equal(UICommon.EUsernameIncompatibility.TooShort, reason);

		// A null name counts as too short.
		Assert.Equal(UICommon.EUsernameIncompatibility.TooShort, UICommon.ValidateGunstormUsername(player.Name, null));
		Assert.Equal(UICommon.EUsernameIncompatibility.Valid, UICommon.ValidateGunstormUsername(player.Name, max));
		Assert.Equal(UICommon.EUsernameIncompatibility.TooLong, UICommon.ValidateGunstormUsername(player.Name, max + "a"));
		// The new name matches the current one whatever the letter case.
		Assert.Equal(UICommon.EUsernameIncompatibility.YourPlayername, UICommon.ValidateGunstormUsername("Commander", "COMMANDER"));
	}

	[Fact]
	public void LabelHelpersFormatValuesTimesAndLongNames()
	{
		LogInOffline();
		LoadTexts();

		// Positive values get a '+', zero gets none, and negatives keep their own minus; grouping
		// follows the current culture through N0.
		Assert.Equal("+" + 1234.ToString("N0"), UICommon.GetSignedStringForValue(1234));
		Assert.Equal("0", UICommon.GetSignedStringForValue(0));
		Assert.Equal((-5).ToString("N0"), UICommon.GetSignedStringForValue(-5));
		float ratio = GameData.GameValues.UIHPToHealthRatio;
		// 15.5 units give 16 and 2.6 gives 3, so fractions are not cut off.
		Assert.Equal(16, UICommon.GetUIDefenseValue(15.5f * ratio));
		Assert.Equal(3, UICommon.GetUIAttackValue(2.6f));
		Assert.Equal("District 3", Localization.Localize(DistrictHelper.DistrictIDToStringID(3)));
		Assert.Equal(86400L, new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc).ToEpochTime());
		// Half a second before the epoch gives -1, so times round down, not toward zero.
		Assert.Equal(-1L, new DateTime(1969, 12, 31, 23, 59, 59, 500, DateTimeKind.Utc).ToEpochTime());

		UILabel timer = Add<UILabel>("Timer");
		timer.localize.key = "Replace_Hours";
		// 1 day, 2 hours, 5 minutes and 3 seconds is 26 whole hours, which the hours label shows.
		UICommon.SetTimespanLabel(timer, new TimeSpan(1, 2, 5, 3));
		Assert.Equal("26", timer.text);

		// A one-line label ten characters wide: the name is cut and ends in "...".
		UILabel name = Add<UILabel>("Name");
		Set(name, "m_LineWidth", 10);
		Set(name, "m_MaxLineCount", 1);
		// Seven characters plus "..." fill the ten-character line.
		Assert.Equal("Command...", UICommon.FormatForLabel("Commander Longname", name));
		Assert.Equal("Short", UICommon.FormatForLabel("Short", name));
	}

	[Fact]
	public void StylePresetsSetFontColourScaleAndEffect()
	{
		UILabel label = null;
		BuildScene(() =>
		{
			label = Add<UILabel>("Counter");
			label.gameObject.AddComponent<LS_GunPlay_LevelScoreCounter_AltColor>();
		});
		// The _AltColor preset takes the non-player colour in Awake.
		Assert.Equal(ElementStyle.NonPlayerLabelColor, label.color);

		UICommon.UpdateColor(label, ElementStyle.NotEnoughCreditsColor, true);
		Assert.Equal(ElementStyle.NotEnoughCreditsColor, label.color);
		// false gives back the preset's colour, not a default.
		UICommon.UpdateColor(label, ElementStyle.NotEnoughCreditsColor, false);
		Assert.Equal(ElementStyle.NonPlayerLabelColor, label.color);
		Assert.Equal("Gunplay_numbersOutlined", label.font.name);
		Assert.Equal(new Vector3(52, 52, 1), label.transform.localScale);

		UILabel text = Add<UILabel>("Text");
		text.gameObject.AddComponent<LS_Artisan12_Text>().ApplyStyle();
		Assert.Equal(UILabel.Effect.Shadow, text.effectStyle);
		Assert.Equal(new Vector2(4, 4), text.effectDistance);
	}

	[Fact]
	public void EveryStylePresetFindsItsFont()
	{
		Type[] presets = typeof(ElementStyle).Assembly.GetTypes().Where(a_Type => a_Type.IsSubclassOf(typeof(ElementStyle)) && !a_Type.IsAbstract).ToArray();
		// The count guard keeps the sweep from passing on an empty type list.
		Assert.True(presets.Length > 60);
		foreach (Type preset in presets)
		{
			UILabel label = Add<UILabel>(preset.Name);
			((ElementStyle)label.gameObject.AddComponent(preset)).ApplyStyle();
			Assert.True(label.font != null, preset.Name + " found no font");
		}
	}
}
