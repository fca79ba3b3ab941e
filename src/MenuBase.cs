/*
 * Singleton menu that owns every ScreenBase found under it, keyed by concrete type, and navigates
 * between them. It keeps a current screen and a stack of previous ones: GoToScreen pushes,
 * GoToPreviousScreen pops, and GoBackToScreen pops until it reaches a given screen. Opening a
 * modal screen leaves the screen beneath visible, and helper methods hide or re-show the screens
 * under a modal down to the first non-modal one. Back presses from the InputManager go to the
 * current screen, and the player info bar is shown and titled to match each screen.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class MenuBase : MonoBehaviour
{
	[SerializeField]
	private InputManager m_InputManager;

	private static MenuBase m_instance = null;

	public event Action<ScreenBase> OnShowScreen;

	public PlayerInfoBar PlayerInfoBar { get; private set; }
	private ScreenBase[] m_Screens;
	protected ScreenBase m_CurrentScreen;
	protected Stack<ScreenBase> m_PreviousScreens;
	private Dictionary<System.Type, ScreenBase> m_ScreenDictionary;

	public static MenuBase GetInstance()
	{
		return m_instance;
	}

	protected virtual void Awake()
	{
		m_instance = this;
		m_PreviousScreens = new Stack<ScreenBase>();

		PlayerInfoBar = transform.GetComponentInChildren<PlayerInfoBar>();
		// Passing true includes inactive children, so screens that start hidden are registered
		// too.
		m_Screens = transform.GetComponentsInChildren<ScreenBase>(true);
		m_ScreenDictionary = new Dictionary<System.Type, ScreenBase>();
		foreach (ScreenBase screen in m_Screens)
		{
			// Dictionary.Add throws on a repeated key, so each screen type may appear only once
			// under the menu.
			m_ScreenDictionary.Add(screen.GetType(), screen);
		}

		if(m_InputManager != null)
		{
			m_InputManager.BackPressed += OnBackPressed;
		}
	}

	protected virtual void Start()
	{
		foreach (ScreenBase screen in m_Screens)
		{
			// Set in Start so it happens after every screen's Awake; every screen then starts
			// hidden.
			screen.OwnerMenu = this;
			screen.Hide();
		}

		if(m_InputManager != null)
		{
			PopupManager popupManager = PopupManager.Get();
			if(popupManager != null)
			{
				popupManager.SetInputManager(m_InputManager);
			}
		}
	}

	private void OnDestroy()
	{
		if(m_InputManager != null)
		{
			m_InputManager.BackPressed -= OnBackPressed;
		}
		m_instance = null;
	}

	public T GetScreen<T>() where T : ScreenBase
	{
		ScreenBase screen;
		m_ScreenDictionary.TryGetValue(typeof(T), out screen);
		return screen as T;
	}

	public T GoToScreen<T>() where T : ScreenBase
	{
		T screen = GetScreen<T>();
		GoToScreen(screen);

		return screen;
	}

	public virtual void GoToScreen(ScreenBase a_NewScreen)
	{
		// Null or already-current screens are ignored, so reopening the current screen does not
		// push it twice.
		if (a_NewScreen == null || a_NewScreen == m_CurrentScreen)
		{
			return;
		}

		if (m_CurrentScreen != null)
		{
			// A modal new screen leaves the current one visible beneath it. A non-modal one hides
			// the current screen and, if that was modal, also hides the screens below it.
			if(!a_NewScreen.IsModal)
			{
				HidePreviousModalsIfModal(m_CurrentScreen);
				m_CurrentScreen.Hide();
			}

			// Avoids pushing the same screen twice in a row when it is already on top of the
			// stack.
			bool shouldPush = m_PreviousScreens.Count == 0 || m_PreviousScreens.Peek() != m_CurrentScreen;
			if(shouldPush)
			{
				m_PreviousScreens.Push(m_CurrentScreen);
			}
		}

		m_CurrentScreen = a_NewScreen;
		ShowCurrentScreen();
		UpdatePlayerInfoBar(m_CurrentScreen);
	}

	private void HidePreviousModalsIfModal(ScreenBase a_Screen)
	{
		if(!a_Screen.IsModal || m_PreviousScreens.Count == 0)
		{
			return;
		}

		// Stack.ToArray lists the most recent screen first, so this hides screens downward until
		// and including the first non-modal one.
		ScreenBase[] previousScreensArray = m_PreviousScreens.ToArray();
		for(int screenIndex = 0; screenIndex < previousScreensArray.Length; screenIndex++)
		{
			previousScreensArray[screenIndex].Hide();
			if(!previousScreensArray[screenIndex].IsModal)
			{
				break;
			}
		}
	}

	private void ShowPreviousModalsIfModal(ScreenBase a_Screen)
	{
		if(!a_Screen.IsModal || m_PreviousScreens.Count == 0)
		{
			return;
		}

		// Re-shows only the first non-modal screen below; any modal screens between it and the top
		// stay hidden.
		ScreenBase[] previousScreensArray = m_PreviousScreens.ToArray();
		for(int screenIndex = 0; screenIndex < previousScreensArray.Length; screenIndex++)
		{
			if(!previousScreensArray[screenIndex].IsModal)
			{
				previousScreensArray[screenIndex].Show();
				break;
			}
		}
	}

	public virtual void GoBackToScreen(ScreenBase a_Screen)
	{
		if (m_CurrentScreen == a_Screen)
		{
			return;
		}

		// The target must be current or on the stack, since Pop on an empty stack throws
		// InvalidOperationException.
		while (m_CurrentScreen != null && a_Screen != m_CurrentScreen)
		{
			m_CurrentScreen.Hide();
			m_CurrentScreen = m_PreviousScreens.Pop();
		}

		ShowCurrentScreen();
	}

	public virtual void GoToPreviousScreen()
	{
		if (m_CurrentScreen != null)
		{
			m_CurrentScreen.Hide();
		}

		if (m_PreviousScreens.Count > 0)
		{
			m_CurrentScreen = m_PreviousScreens.Pop();

			if(m_CurrentScreen != null)
			{
				ShowCurrentScreen();
				ShowPreviousModalsIfModal(m_CurrentScreen);
			}

			UpdatePlayerInfoBar(m_CurrentScreen);
		}
		else
		{
			// With an empty stack the current screen is hidden but stays as m_CurrentScreen, and
			// the info bar is hidden.
			PlayerInfoBar.gameObject.SetActive(false);
		}
	}

	private void ShowCurrentScreen()
	{
		// OnShowScreen fires before Show, and only when the screen was not already shown.
		if(!m_CurrentScreen.IsShown)
		{
			Utils.SafeCall(OnShowScreen, m_CurrentScreen);
			m_CurrentScreen.Show();
		}
	}

	private void UpdatePlayerInfoBar(ScreenBase a_Screen)
	{
		if (a_Screen.WantsPlayerBar)
		{
			PlayerInfoBar.gameObject.SetActive(true);
			PlayerInfoBar.SetTitle(a_Screen.Title);
			PlayerInfoBar.SetValuesFromPlayer(true);
		}
		else
		{
			PlayerInfoBar.gameObject.SetActive(false);
		}
	}

	private bool OnBackPressed()
	{
		// Returns whether the press was handled; it is passed on only when the screen's back
		// button is pressable.
		if(m_CurrentScreen != null && UICommon.IsButtonPressable(m_CurrentScreen.BackButton))
		{
			m_CurrentScreen.BackPressed();
			return true;
		}
		return false;
	}

	public bool IsAnyScreenVisibleExceptThis(ScreenBase a_Screen)
	{
		bool screenVisible = false;
		foreach (ScreenBase screen in m_Screens)
		{
			// Checks activeSelf, so a screen active under an inactive parent still counts as
			// visible.
			if (screen != a_Screen && screen.CachedGameObject.activeSelf == true)
			{
				screenVisible = true;
				break;
			}
		}
		return screenVisible;
	}
}
