using UnityEngine;



public class UnlockPopup : Popup
{
	[SerializeField] GameObject m_OKButton = null;

	[SerializeField] Animation m_PlopAnimation = null;

	[SerializeField] GameObject m_UnlockUIElementPrefab = null;

	[SerializeField] UIGrid m_Grid = null;

	[SerializeField]
	string m_DefaultTitle			= "Label_RankUpTitle";

	[SerializeField]
	string m_DefaultSubtitle		= "Label_Unlocks_RankUp";

	// audio related
	[SerializeField] string					m_AudioItemName		= null;

	// titles related...
	[SerializeField] UILabel				m_TitleLabel		= null;
	[SerializeField] UILabel				m_SubtitleLabel		= null;

	//-------------------------------------------------------------
	private System.Action m_OnOk;

	/// <summary>
	/// The OK button also serves as the popup's back button, so both paths end in OnBackPressed.
	/// </summary>
	protected override GameObject BackButton { get { return m_OKButton; } }

	protected override void Awake()
	{
		// Registered before base.Awake runs.
		UIEventListener.Get(m_OKButton).onClick += OnOkClicked;
		base.Awake();
	}

	// If a_UnlockInfoElement is already known (i.e. new unlock), then you can pass it directly in to the activate function.
	public void Activate( GameData.UnlockInfoElement a_UnlockInfoElement, System.Action a_OnOk)
	{
		m_OnOk = a_OnOk;

		// Clears any leftovers first, so the grid only ever holds the one element added below.
		ClearGrid();
		Show();

		// Play plop animation
		if (m_PlopAnimation != null)
		{
			m_PlopAnimation.Play();
		}

		GameObject go = NGUITools.AddChild(m_Grid.gameObject, m_UnlockUIElementPrefab.gameObject);
		
		UnlockUIElement uiElement = go.GetComponent<UnlockUIElement>();
		uiElement.SetCapacityIncreaseElement(a_UnlockInfoElement);

		// Choose which title to use.
		if (!string.IsNullOrEmpty(a_UnlockInfoElement.m_UnlockTitle))
		{
			// Don't use 'SetKeyText'/'m_TitleLabel.localize.key' (with regular title) because we want to be able to revert back to 'RankUpTitle'
			m_TitleLabel.localize.key = a_UnlockInfoElement.m_UnlockTitle;
			// A custom title clears the subtitle; the default pair is restored on the next
			// activation without a custom title.
			m_SubtitleLabel.localize.key = string.Empty;
		}
		else
		{
			m_TitleLabel.localize.key = m_DefaultTitle;
			m_SubtitleLabel.localize.key = m_DefaultSubtitle;
		}

		// console commands can lead to being past the 'OPEN' position of the popup, which can cause the grid to be offscreen, so force it to center.
		Transform gridTransform = m_Grid.transform;
		Vector3 localPos = gridTransform.localPosition;
		localPos.x = 0.0f;
		gridTransform.localPosition = localPos;

		// Repositions only after the x offset is zeroed, so the grid lays out around the centre.
		m_Grid.Reposition(false);

		// Play audio
		AudioController.Play(m_AudioItemName);
	}

	//-------------------------------------------------------------
	public override void Deactivate()
	{
		base.Deactivate();

		// NOTE: currently discarding the CapacityUp Unlock objects afterwards...
		ClearGrid();

		// Dropped so that a later back press cannot call a stale callback.
		m_OnOk = null;
	}
	//-------------------------------------------------------------
	private void ClearGrid()
	{
		if (m_Grid != null)
		{
			// Don't use grid.RemoveChild(items[i]) here, you need the debug, as it's "backwards"
			Transform retainer = m_Grid.transform;
			// Walks backwards because each child is detached as it goes, which shifts the indices
			// of later children.
			for (int a = retainer.childCount - 1; a >= 0; a--)
			{
				Transform t = retainer.GetChild(a);
				// Detached first because Destroy only takes effect at the end of the frame, and
				// the grid would still count the child until then.
				t.parent = null;
				GameObject.Destroy(t.gameObject);
			}
		}
	}

	//-------------------------------------------------------------
	void OnOkClicked(GameObject a_Button)
	{
		OnBackPressed();
	}
	//-------------------------------------------------------------

	protected override void OnBackPressed()
	{
		// Copied before Deactivate, because Deactivate clears m_OnOk.
		System.Action OnOk = m_OnOk;
		Deactivate();
		Utils.SafeCall(OnOk);
	}

	//-------------------------------------------------------------
}
