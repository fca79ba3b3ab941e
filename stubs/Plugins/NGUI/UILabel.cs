// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// A text widget. Keeps its text, font and effect settings, and its localisation (localize), which writes the
/// localised text of its key into text. Without glyph data every character counts one unit wide (the label's
/// scale is its font size) and every line one unit tall.
/// </summary>
public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
	}

	[SerializeField] private string m_Text = "";
	/// <summary>Localisation key from the prefab; empty when code sets the text.</summary>
	[SerializeField] private string m_Key = "";
	[SerializeField] private UIFont m_Font;
	[SerializeField] private Effect m_EffectStyle = Effect.None;
	[SerializeField] private Color m_EffectColor = Color.black;
	[SerializeField] private Vector2 m_EffectDistance = Vector2.one;
	[SerializeField] private bool m_ShrinkToFit;
	/// <summary>Widest line in pixels; 0 for no limit.</summary>
	[SerializeField] private int m_LineWidth;
	/// <summary>Most lines shown; 0 for no limit.</summary>
	[SerializeField] private int m_MaxLineCount;

	private UILocalize m_Localize;

	public string text
	{
		get { return m_Text; }
		set { m_Text = value ?? string.Empty; }
	}

	public UIFont font
	{
		get { return m_Font; }
		set { m_Font = value; }
	}

	public Effect effectStyle
	{
		get { return m_EffectStyle; }
		set { m_EffectStyle = value; }
	}

	public Color effectColor
	{
		get { return m_EffectColor; }
		set { m_EffectColor = value; }
	}

	public Vector2 effectDistance
	{
		get { return m_EffectDistance; }
		set { m_EffectDistance = value; }
	}

	public bool shrinkToFit
	{
		get { return m_ShrinkToFit; }
		set { m_ShrinkToFit = value; }
	}

	/// <summary>The label's localisation, made on first use from the prefab's key.</summary>
	public UILocalize localize
	{
		get
		{
			if (m_Localize == null)
			{
				m_Localize = new UILocalize(this, m_Key);
			}
			return m_Localize;
		}
	}

	/// <summary>Printed size of the text in font units: longest line by number of lines.</summary>
	public override Vector2 relativeSize
	{
		get
		{
			Vector2 size;
			GetProcessedText(m_Text, out size);
			return size;
		}
	}

	/// <summary>Picks up a new language table for a localised label.</summary>
	public override void Update()
	{
		if (m_Localize != null || !string.IsNullOrEmpty(m_Key))
		{
			localize.Refresh();
		}
	}

	internal void SetLocalizeKey(string a_Key)
	{
		m_Key = a_Key;
	}

	/// <summary>
	/// a_Text as the label would show it: wrapped at the line width (a breaking space becomes a line break, a
	/// word wider than a line is split) and cut after the last allowed line. a_LocalSize is its printed size.
	/// </summary>
	public string GetProcessedText(string a_Text, out Vector2 a_LocalSize)
	{
		string processed = a_Text ?? string.Empty;
		float fontSize = Mathf.Abs(cachedTransform.localScale.x);
		int maxChars = (m_LineWidth > 0 && fontSize > 0f) ? Mathf.Max(1, (int)(m_LineWidth / fontSize)) : 0;
		List<string> lines = new List<string>();
		foreach (string paragraph in processed.Split('\n'))
		{
			Wrap(paragraph, maxChars, lines);
		}
		if (m_MaxLineCount > 0 && lines.Count > m_MaxLineCount)
		{
			lines.RemoveRange(m_MaxLineCount, lines.Count - m_MaxLineCount);
		}
		int widest = 0;
		foreach (string line in lines)
		{
			widest = Mathf.Max(widest, line.Length);
		}
		a_LocalSize = new Vector2(widest, lines.Count);
		return string.Join("\n", lines);
	}

	private static void Wrap(string a_Paragraph, int a_MaxChars, List<string> a_Lines)
	{
		if (a_MaxChars <= 0 || a_Paragraph.Length <= a_MaxChars)
		{
			a_Lines.Add(a_Paragraph);
			return;
		}
		StringBuilder line = new StringBuilder();
		foreach (string word in a_Paragraph.Split(' '))
		{
			if (line.Length > 0 && line.Length + 1 + word.Length > a_MaxChars)
			{
				a_Lines.Add(line.ToString());
				line.Length = 0;
			}
			else if (line.Length > 0)
			{
				line.Append(' ');
			}
			string rest = word;
			while (line.Length + rest.Length > a_MaxChars)
			{
				int take = a_MaxChars - line.Length;
				line.Append(rest, 0, take);
				a_Lines.Add(line.ToString());
				line.Length = 0;
				rest = rest.Substring(take);
			}
			line.Append(rest);
		}
		a_Lines.Add(line.ToString());
	}
}
