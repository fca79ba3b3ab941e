// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using VGLocalization;

/// <summary>
/// The game maker's localisation of one UILabel (UILabel.localize). Wraps a VGLocalization.LocalizedText, which
/// holds the "$" (literal text) and placeholder rules, and writes its text into the label whenever it changes.
/// </summary>
public class UILocalize
{
	private readonly UILabel m_Label;
	private readonly LocalizedText m_Text;

	internal UILocalize(UILabel a_Label, string a_Key)
	{
		m_Label = a_Label;
		m_Text = new LocalizedText(a_Key);
		Refresh();
	}

	public string key
	{
		get { return m_Text.key; }
		set
		{
			m_Text.key = value;
			m_Label.SetLocalizeKey(value);
			Refresh();
		}
	}

	/// <summary>Replaces the localised text of a_PlaceholderKey with a_Text.</summary>
	public void ReplacekeyWithString(string a_PlaceholderKey, string a_Text)
	{
		m_Text.ReplaceKeyWithString(a_PlaceholderKey, a_Text);
		Refresh();
	}

	/// <summary>Replaces the localised text of a_PlaceholderKey with the localised text of a_Key.</summary>
	public void ReplacekeyWithKey(string a_PlaceholderKey, string a_Key)
	{
		m_Text.ReplaceKeyWithKey(a_PlaceholderKey, a_Key);
		Refresh();
	}

	/// <summary>Writes the text into the label when the key, a rule or the language table changed.</summary>
	internal void Refresh()
	{
		if (m_Text.IsChanged())
		{
			m_Label.text = m_Text.ToString();
		}
	}
}
