// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>
/// A checkbox: a click (the OnClick message) toggles it. Within a radio group (the checkboxes sharing a
/// radioButtonRoot) checking one clears the others, and a checked one is cleared only by checking another.
/// Before its Start, setting it also sets startsChecked; at Start it takes startsChecked.
/// </summary>
public class UICheckbox : MonoBehaviour
{
	public bool startsChecked = true;
	/// <summary>Set by code; not serialized, so no blank placeholder root splits a group.</summary>
	[System.NonSerialized] public Transform radioButtonRoot;

	private bool m_Checked = true;
	private bool m_Started;

	public bool isChecked
	{
		get { return m_Checked; }
		set
		{
			if (radioButtonRoot == null || value || !m_Started)
			{
				Set(value);
			}
		}
	}

	private void Start()
	{
		m_Checked = !startsChecked;
		m_Started = true;
		Set(startsChecked);
	}

	private void OnClick()
	{
		if (enabled)
		{
			isChecked = !isChecked;
		}
	}

	private void Set(bool a_State)
	{
		if (!m_Started)
		{
			m_Checked = a_State;
			startsChecked = a_State;
		}
		else if (m_Checked != a_State)
		{
			if (radioButtonRoot != null && a_State)
			{
				foreach (UICheckbox other in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
				{
					if (other != this && other.radioButtonRoot == radioButtonRoot)
					{
						other.Set(false);
					}
				}
			}
			m_Checked = a_State;
		}
	}
}
