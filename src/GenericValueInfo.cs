/*
 * Puts an integer into a localized label's m_ReplaceString placeholder with group separators;
 * under an English culture, 12345 becomes "12,345".
 */
using UnityEngine;

public class GenericValueInfo : MonoBehaviour
{
	public void SetValue(int a_Value)
	{
		m_ValueLabel.localize.ReplacekeyWithString(m_ReplaceString, a_Value.ToString("N0"));
	}
	
#pragma warning disable 0649

	[SerializeField] UILabel m_ValueLabel = null;
	[SerializeField] string m_ReplaceString = "Replace_Value";
	
#pragma warning restore 0649
	
}
