/*
 * Popup that reveals a collected reward: each public Activate overload shows the popup, sets the
 * title, hides all three reward nodes and stores an OK callback, then the item type or a unit's
 * rarity chooses the clip, gacha hierarchy, sounds, label key and reward node to show. Awake
 * prepares and disables every assigned AnimatedHierarchy so only the one enabled for the current
 * reward runs. Closing goes through OnBackPressed, which hides the UI via HideSelf, disables
 * running hierarchies, drops input events and then invokes the saved callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RewardPopup : Popup
{
	private const string m_LabelUnit = "Label_ContentPopUp_Unit";
	private const string m_LabelCredits = "Label_ContentPopUp_Credits";
	private const string m_LabelCoins = "Label_Reward_RankUp";
	
	[SerializeField]
	private UILabel m_Title;

	[SerializeField]
	private UILabel m_ItemLabel;

	[SerializeField]
	private GameObject m_UnitRewardNode;

	[SerializeField]
	private GameObject m_CreditsRewardNode;

	[SerializeField]
	private GameObject m_CoinsRewardNode;

	[SerializeField]
	private GameObject m_Blocker;

	[SerializeField]
	private Button3D m_OKButton;

	[SerializeField]
	private Animation m_AnimNode;

	[SerializeField]
	private AnimationClip m_GenericAnimation;

	[SerializeField]
	private AnimatedHierarchy m_GenericGatchaAnim;

	[SerializeField]
	private string m_GenericAudioName;

	[SerializeField]
	private string m_RaysAudioName;

	[SerializeField]
	private AnimationClip m_CommonAnimation;

	[SerializeField]
	private AnimatedHierarchy m_CommonGatchaAnim;

	[SerializeField]
	private AnimationClip m_RareAnimation;

	[SerializeField]
	private AnimatedHierarchy m_RareGatchaAnim;

	[SerializeField]
	private AnimationClip m_EpicAnimation;

	[SerializeField]
	private AnimatedHierarchy m_EpicGatchaAnim;

	[SerializeField]
	private AnimationClip m_LegendaryAnimation;

	[SerializeField]
	private AnimatedHierarchy m_LegendaryGatchaAnim;

	/// <summary>
	/// Filled in Awake with the assigned gacha hierarchies only; DisableAnimations walks it when
	/// the popup hides.
	/// </summary>
	private List<AnimatedHierarchy> m_AnimatedHierarchies = new List<AnimatedHierarchy>();

	[SerializeField]	
	private GameObject[] m_UINodes;

	private Action m_OnOk;

	public UILocalize TitleLocalisation { get { return m_Title.localize; } }

	protected override GameObject BackButton { get { return m_OKButton.gameObject; } }

	protected override void Awake()
	{
		UIEventListener.Get(m_OKButton.gameObject).onClick += OnOkClicked;

		AddIfNotNull(m_AnimatedHierarchies, m_GenericGatchaAnim);
		AddIfNotNull(m_AnimatedHierarchies, m_CommonGatchaAnim);
		AddIfNotNull(m_AnimatedHierarchies, m_RareGatchaAnim);
		AddIfNotNull(m_AnimatedHierarchies, m_EpicGatchaAnim);
		AddIfNotNull(m_AnimatedHierarchies, m_LegendaryGatchaAnim);

		// Every hierarchy is initialised, preloaded and disabled up front, so each reveal starts
		// with all of them off.
		foreach (AnimatedHierarchy animHierarchy in m_AnimatedHierarchies)
		{
			animHierarchy.Init();
			animHierarchy.Preload();
			animHierarchy.Disable();
		}

		base.Awake();
	}

	private static void AddIfNotNull(List<AnimatedHierarchy> a_AnimatedHierarchies, AnimatedHierarchy a_AnimatedHierarchy)
	{
		if (a_AnimatedHierarchy != null)
			a_AnimatedHierarchies.Add(a_AnimatedHierarchy);
	}

	/// <summary>
	/// Runs the item overload first, then overwrites the item label key that the SetUnit,
	/// SetCredits and SetCoins helpers have just written.
	/// </summary>
	public void Activate(ItemContent a_ItemCollected, string a_LocalisedTitle, string a_LocalisedItemLabel, Action a_OnOk)
	{
		Activate(a_ItemCollected, a_LocalisedTitle, a_OnOk);
		m_ItemLabel.localize.key = a_LocalisedItemLabel;
	}

	public void Activate(ItemContent a_ItemCollected, string a_LocalisedTitle, Action a_OnOk)
	{
		Activate(a_LocalisedTitle, a_OnOk);

		// Each case casts to the matching subtype; the credits and coins helpers show nothing when
		// the cast yields null.
		switch (a_ItemCollected.ItemType)
		{
			case ItemContent.EItemType.Unit:
				SetUnitOnScreen(a_ItemCollected as ItemContent_Unit);
				break;
			case ItemContent.EItemType.Credits:
				SetCreditsOnScreen(a_ItemCollected as ItemContent_Credits);
				break;
			case ItemContent.EItemType.Coins:
				SetCoinsOnScreen(a_ItemCollected as ItemContent_Coins);
				break;
			default:
				Debug.LogWarning("The item " + a_ItemCollected.ItemType + " can't be displayed in the UI yet");
				break;
		}
	}

	/// <summary>
	/// Used when the caller already holds an AvailableUnit; a_ShowRarityEffects picks the
	/// rarity-specific clip and hierarchy instead of the generic ones.
	/// </summary>
	public void Activate(AvailableUnit a_Unit, string a_LocalisedTitle, bool a_ShowRarityEffects, Action a_OnOk)
	{
		Activate(a_LocalisedTitle, a_OnOk);
		SetUnitOnScreen(a_Unit, a_ShowRarityEffects);
	}

	/// <summary>
	/// Shared opening step: all three reward nodes are hidden here so only the one chosen
	/// afterwards becomes visible, even when the popup is reopened while still shown.
	/// </summary>
	private void Activate(string a_LocalisedTitle, Action a_OnOk)
	{
		ShowSelf();
		m_Title.localize.key = a_LocalisedTitle;
		m_OnOk = a_OnOk;
		if (m_UnitRewardNode != null)
			UICommon.ShowUIElements(m_UnitRewardNode, false);
		if (m_CreditsRewardNode != null)
			UICommon.ShowUIElements(m_CreditsRewardNode, false);
		if (m_CoinsRewardNode != null)
			UICommon.ShowUIElements(m_CoinsRewardNode, false);
	}

	void DisableAnimations()
	{
		foreach (AnimatedHierarchy animHierarchy in m_AnimatedHierarchies)
		{
			if (animHierarchy.Enabled)
			{
				animHierarchy.Disable();
			}
		}
	}

	/// <summary>
	/// The blocker's active state serves as the open flag: showing twice does not connect input
	/// events twice, and HideSelf does nothing when already hidden.
	/// </summary>
	private void ShowSelf()
	{
		if (!m_Blocker.activeSelf)
		{
			foreach(GameObject targetGO in m_UINodes)
			{
				UICommon.ShowUIElements(targetGO, true);
			}
			m_Blocker.SetActive(true);
			m_OKButton.isEnabled = true;
			ConnectToInputEvents();
		}
	}

	private void HideSelf()
	{
		if (m_Blocker.activeSelf)
		{
			foreach(GameObject targetGO in m_UINodes)
			{
				UICommon.ShowUIElements(targetGO, false);
			}
			m_Blocker.SetActive(false);
			m_OKButton.isEnabled = false;
			DisableAnimations();
			DisconnectFromInputEvents();
		}
	}

	/// <summary>
	/// Replaces the base Deactivate without calling it; hiding is done entirely by HideSelf.
	/// </summary>
	public override void Deactivate()
	{
		HideSelf();
		m_OnOk = null;
	}

	void OnOkClicked(GameObject a_Button)
	{
		OnBackPressed();
	}

	protected override void OnBackPressed()
	{
		// The callback is copied before Deactivate clears m_OnOk, so it still runs once, after the
		// popup is hidden, and may reopen the popup without being undone.
		var del = m_OnOk;
		Deactivate();
		if (del != null)
			del();
	}

	void SetUnitOnScreen(ItemContent_Unit a_Content)
	{
		GameData.UnitDefinition unitDef;
		if (GameData.FindUnitDefinitionForUnitID(a_Content.UnitID, out unitDef))
		{
			// When the unit ID has no definition, nothing is shown and the reward nodes stay
			// hidden.
			AvailableUnit aUnit = new AvailableUnit(unitDef, a_Content.UnitPoints, a_Content.AttackOffset, a_Content.DefenseOffset, -1);
			if (aUnit != null)
			{
				SetUnitOnScreen(aUnit, true);
			}
		}
	}

	void SetUnitOnScreen(AvailableUnit a_Unit, bool a_ShowRarityEffects)
	{
		if (a_ShowRarityEffects)
		{
			// Rarity 0 to 3 selects the common, rare, epic or legendary clip and hierarchy, e.g.
			// Rarity 2 plays m_EpicAnimation and enables m_EpicGatchaAnim; any other value only
			// logs an error, and m_AnimNode then plays whatever clip it already had.
			switch (a_Unit.Rarity)
			{
				case 0:
					{
						m_AnimNode.clip = m_CommonAnimation;
						m_CommonGatchaAnim.Enable();
						break;
					}
				case 1:
					{
						m_AnimNode.clip = m_RareAnimation;
						m_RareGatchaAnim.Enable();
						break;
					}
				case 2:
					{
						m_AnimNode.clip = m_EpicAnimation;
						m_EpicGatchaAnim.Enable();
						break;
					}
				case 3:
					{
						m_AnimNode.clip = m_LegendaryAnimation;
						m_LegendaryGatchaAnim.Enable();
						break;
					}
				default:
					Debug.LogError("Tried to set a non existing rarity in a reward popup");
					break;
			}
		}
		else {
			m_GenericGatchaAnim.Enable();
			m_AnimNode.clip = m_GenericAnimation;
			AudioController.Play( m_GenericAudioName );
		}
		m_AnimNode.Play();
		AudioController.Play( m_RaysAudioName );
		UICommon.ShowUIElements(m_UnitRewardNode, true);
		if (m_ItemLabel != null)
		{
			m_ItemLabel.localize.key = a_Unit.RarityLabel;
		}
		var unitInfo = m_UnitRewardNode.GetComponentInChildren<UnitInfo>();
		if (unitInfo != null)
		{
			unitInfo.SetUnit(a_Unit);
		}

		// Any rarity above common shown with effects triggers the Rare guide, only when guides are
		// enabled and that guide is not yet completed.
		if(a_ShowRarityEffects && a_Unit.Rarity > 0)
		{
			if(TutorialUtils.AreGuidesEnabled())
			{
				if(Player.Get().IsGuideCompleted(Player.EGuides.Rare) == false)
				{
					TutorialUtils.TriggerGuide( Player.EGuides.Rare );
				}
			}
		}
	}

	void SetCreditsOnScreen(ItemContent_Credits a_Content)
	{
		if (a_Content != null)
		{
			SetCreditsOnScreen(a_Content.Amount);
		}
	}

	/// <summary>
	/// Credits use the generic clip and hierarchy plus both the generic and rays sounds; the amount
	/// goes to the first GenericValueInfo found under the credits node.
	/// </summary>
	void SetCreditsOnScreen(int a_Credits)
	{
		m_GenericGatchaAnim.Enable();
		m_AnimNode.clip = m_GenericAnimation;
		m_AnimNode.Play();
		AudioController.Play( m_GenericAudioName );
		AudioController.Play( m_RaysAudioName );
		if (m_ItemLabel != null)
		{
			m_ItemLabel.localize.key = m_LabelCredits;
		}
		if (m_CreditsRewardNode != null)
		{
			UICommon.ShowUIElements(m_CreditsRewardNode, true);
			var component = m_CreditsRewardNode.GetComponentInChildren<GenericValueInfo>();
			if (component)
			{
				component.SetValue(a_Credits);
			}
		}
	}
	
	void SetCoinsOnScreen(ItemContent_Coins a_Content)
	{
		if (a_Content != null)
		{
			SetCoinsOnScreen(a_Content.Amount);
		}
	}

	/// <summary>
	/// Unlike the credits path, the generic hierarchy is null-checked here and the rays sound is
	/// not played.
	/// </summary>
	void SetCoinsOnScreen(int a_Coins)
	{
		if ( m_GenericGatchaAnim != null )
			m_GenericGatchaAnim.Enable();
		m_AnimNode.clip = m_GenericAnimation;
		m_AnimNode.Play();
		AudioController.Play( m_GenericAudioName );
		if (m_ItemLabel != null)
		{
			m_ItemLabel.localize.key = m_LabelCoins;
		}
		if (m_CoinsRewardNode != null)
		{
			UICommon.ShowUIElements(m_CoinsRewardNode, true);
			var component = m_CoinsRewardNode.GetComponentInChildren<GenericValueInfo>();
			if (component)
			{
				component.SetValue(a_Coins);
			}
		}
	}
	
	/// <summary>
	/// Lets the tutorial close the popup exactly as the OK button would, including running the
	/// stored callback.
	/// </summary>
	public void TutorialCloseRewardPopup()
	{
		OnOkClicked( null );
	}
}
