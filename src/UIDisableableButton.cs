/*
 * Button whose enabled state is its collider's enabled flag: setting isEnabled toggles the
 * collider and tints disableTarget with the normal or disabled colour, and OnEnable reapplies the
 * tint. OnPress raises OnPressEvent on press down while the component is enabled.
 */
using System;
using UnityEngine;

public class UIDisableableButton : MonoBehaviour 
{
	[SerializeField] private UITexture disableTarget;
	[SerializeField] private Color normalColor = Color.white;
	[SerializeField] private Color disabledColor = Color.grey;
	
	public event Action OnPressEvent;

	private Collider m_CachedCollider;

	private void Awake() 
	{
		m_CachedCollider = collider;
	}

	protected void OnEnable() 
	{
		UpdateColor(isEnabled);
	}

	public bool isEnabled
	{
		// Reports false when there is no collider, and the setter then does nothing.
		get { return m_CachedCollider && m_CachedCollider.enabled; }
		set
		{
			if (m_CachedCollider == null) return;

			// The tint is only updated when the state actually changes.
			if (m_CachedCollider.enabled != value) 
			{
				m_CachedCollider.enabled = value;
				UpdateColor(value);
			}
		}
	}

	public void UpdateColor(bool shouldBeEnabled) 
	{
	    if (disableTarget) 
		{
			disableTarget.color = shouldBeEnabled ? normalColor : disabledColor;
		}
	}

	public void OnPress(bool a_IsPressed)
	{
		// Checks the component's own enabled flag, not isEnabled, and ignores the release half of
		// a press.
		if (enabled && a_IsPressed && OnPressEvent != null)
			OnPressEvent();
	}
}
