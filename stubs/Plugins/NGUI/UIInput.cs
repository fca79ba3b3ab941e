// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>A text input field. The stand-in has no keyboard: it keeps the text that code sets.</summary>
public class UIInput : MonoBehaviour
{
	/// <summary>Checks each typed character; returns the character to add, or 0 to refuse it.</summary>
	public delegate char Validator(string a_CurrentText, char a_NextChar);
	/// <summary>Receives the text when it is submitted.</summary>
	public delegate void OnSubmit(string a_InputString);

	public Validator validator;
	public OnSubmit onSubmit;

	[SerializeField] private string m_Text = "";

	public string text
	{
		get { return m_Text; }
		set { m_Text = value ?? string.Empty; }
	}
}
