using UnityEngine;

/// <summary>
/// One screen of a MenuBase. The menu shows and hides it and hands it the back key; the screen's own back
/// button calls BackPressed too. Subclasses add OnShown/OnHidden work.
/// </summary>
public abstract class ScreenBase : MonoBehaviour
{
	[SerializeField]
	private string m_Title;

	[SerializeField]
	private GameObject m_BackButton;

	/// <summary>Modal screens open over the current screen without hiding it.</summary>
	[SerializeField]
	private bool m_IsModal;

	[SerializeField]
	private bool m_WantsPlayerBar;

	/// <summary>Full-screen screens hide the world behind them.</summary>
	[SerializeField]
	private bool m_IsFullScreen;

	private GameObject m_CachedGameObject;

	/// <summary>Localisation key of the title the player bar shows.</summary>
	public string Title
	{
		get { return m_Title; }
		set { m_Title = value; }
	}

	public MenuBase OwnerMenu { get; set; }

	public GameObject BackButton
	{
		get { return m_BackButton; }
	}

	public bool IsShown
	{
		get { return CachedGameObject.activeSelf; }
	}

	public bool IsModal
	{
		get { return m_IsModal; }
	}

	public bool WantsPlayerBar
	{
		get { return m_WantsPlayerBar; }
	}

	public bool IsFullScreen
	{
		get { return m_IsFullScreen; }
	}

	/// <summary>The screen's object, cached on first use (the menu may ask before the screen woke).</summary>
	public GameObject CachedGameObject
	{
		get
		{
			if (m_CachedGameObject == null)
			{
				m_CachedGameObject = gameObject;
			}
			return m_CachedGameObject;
		}
	}

	protected virtual void Awake()
	{
		if (m_BackButton != null)
		{
			UIEventListener.Get(m_BackButton).onClick += OnBackButtonClicked;
		}
	}

	public void Show()
	{
		CachedGameObject.SetActive(true);
		OnShown();
	}

	public void Hide()
	{
		OnHidden();
		CachedGameObject.SetActive(false);
	}

	protected virtual void OnShown()
	{
	}

	protected virtual void OnHidden()
	{
	}

	/// <summary>The back key or the back button; screens without a way back keep this empty default.</summary>
	public virtual void BackPressed()
	{
	}

	private void OnBackButtonClicked(GameObject a_Button)
	{
		BackPressed();
	}
}
