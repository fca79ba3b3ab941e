using UnityEngine;

/// <summary>
/// A popup window: activating it shows its object and lets it take the back key from the InputManager
/// that PopupManager holds; deactivating hides it and lets the key go.
/// </summary>
public abstract class Popup : MonoBehaviour
{
	/// <summary>The InputManager whose back key this popup listens to while open; null while closed.</summary>
	private InputManager m_ConnectedInputManager;

	/// <summary>The button that the back key stands for: the key only acts while this button can be pressed.</summary>
	protected abstract GameObject BackButton { get; }

	protected virtual void Awake()
	{
	}

	public virtual void Activate()
	{
		Show();
	}

	public virtual void Deactivate()
	{
		Hide();
	}

	public bool IsActive()
	{
		return gameObject.activeSelf;
	}

	/// <summary>The back key's default: close the popup.</summary>
	protected virtual void OnBackPressed()
	{
		Deactivate();
	}

	protected void Show()
	{
		gameObject.SetActive(true);
		ConnectToInputEvents();
	}

	protected void Hide()
	{
		DisconnectFromInputEvents();
		gameObject.SetActive(false);
	}

	/// <summary>Listens to the back key; a popup already listening is not added twice.</summary>
	protected void ConnectToInputEvents()
	{
		DisconnectFromInputEvents();
		PopupManager popupManager = PopupManager.Get();
		// Popups made outside a menu scene (the error popups at start-up) have no InputManager to listen to.
		if (popupManager != null && popupManager.GetInputManager() != null)
		{
			m_ConnectedInputManager = popupManager.GetInputManager();
			m_ConnectedInputManager.BackPressed += HandleBackPressed;
		}
	}

	protected void DisconnectFromInputEvents()
	{
		if (m_ConnectedInputManager != null)
		{
			m_ConnectedInputManager.BackPressed -= HandleBackPressed;
			m_ConnectedInputManager = null;
		}
	}

	/// <summary>Takes the back key (true stops the other listeners) when the back button can be pressed.</summary>
	private bool HandleBackPressed()
	{
		if (UICommon.IsButtonPressable(BackButton))
		{
			OnBackPressed();
			return true;
		}
		return false;
	}
}
