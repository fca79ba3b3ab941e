/*
 * Runs a Unity screen where the player fills material slots for a base unit, previews the fused
 * result, pays for the fusion and watches it play out. OpenFusionScreen must run before the screen
 * is shown, because OnShown and UpdateFusionScreen read the base unit and the preview that it sets
 * up. Each slot holds an index into m_AvailableUnits, or -1 when empty. After any change to a
 * slot, UpdateFuseTargetExample rebuilds m_FuseTargetExample, and UpdateFusionScreen redraws the
 * buttons, cost, arrows and text from it. Confirming a fusion calls the host's FuseUnitDelegate;
 * when the host reports back, the FusionAnimation coroutine plays, then the reward popup opens and
 * the screen resets.
 */
using System;
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class FusionScreen : ScreenBase
{
	/// <summary>
	/// Raised right after the reward popup is activated at the end of FusionAnimation.
	/// </summary>
	public event System.Action OnFusionPopupShown;
	/// <summary>
	/// Raised from OnFusionResultsOk, which the reward popup calls when it completes.
	/// </summary>
	public event System.Action OnFusionResultsClosed;
	
	/// <summary>
	/// Localization keys for the fuse confirmation popup that is used when no hard currency is
	/// needed.
	/// </summary>
	[SerializeField]
	private string m_ConfirmationTitleLabel = "Label_ConfirmFusion_Title";
	[SerializeField]
	private string m_ConfirmationLabel = "Label_ConfirmFusion";
	[SerializeField]
	private string m_ConfirmationOkLabel = "Button_OK";
	[SerializeField]
	private string m_ConfirmationCancelLabel = "Button_Cancel";

	[SerializeField]
	private string m_NoUnitsFoundToFuseMessageTitleLabel = "Label_NoFuseUnitsFound_Title";
	[SerializeField]
	private string m_NoUnitsFoundToFuseMessageLabel = "Label_NoFuseUnitsFound";
	/// <summary>
	/// Reason keys returned by GetFusionAvailabilityState, shown by the unit picker for rejected
	/// units.
	/// </summary>
	[SerializeField]
	private string m_UnitIsBaseLabel = "Label_UnitIsBaseUnit";
	[SerializeField]
	private string m_UnitIsOtherMaterialLabel = "Label_UnitIsOtherMaterialUnit";
	[SerializeField]
	private string m_UnitIsSelectedLabel = "Label_UnitIsSelectedUnit";
	[SerializeField]
	private string m_NoUnitsFoundToFuseOkLabel = "Button_OK";

	[SerializeField]
	private string m_FusionResultTitleLabel = "Label_FusionResultTitle";
	[SerializeField]
	private string m_FusionMaterialRemainderTitleLabel = "Label_FusionMaterialRemainder_Title";
	[SerializeField]
	private string m_FusionMaterialRemainderLabel = "Label_FusionMaterialRemainder";

	/// <summary>
	/// Seconds between the start of the fusion visuals and the start of the level bar sweep.
	/// </summary>
	[SerializeField]
	private float m_DelayForBaseUnitAnimation = 0.8f;
	/// <summary>
	/// Length in seconds of the level bar sweep from the old level to the new level.
	/// </summary>
	[SerializeField]
	private float m_BaseUnitAnimationDuration = 1.5f;
	
	[SerializeField]
	private GameObject m_FuseButton;
	[SerializeField]
	private GameObject m_FillMaterialUnitsButton;

	[SerializeField]
	private UnitInfo m_BaseUnitInfo;

	/// <summary>
	/// Parallel arrays indexed by material slot. Awake and the update methods index the clear and
	/// auto-fill button arrays up to m_MaterialUnitInfo.Length, so those arrays need at least that
	/// many entries.
	/// </summary>
	[SerializeField]
	private UnitInfo[] m_MaterialUnitInfo;
	[SerializeField]
	private GameObject[] m_MaterialUnitClearButton;
	[SerializeField]
	private GameObject[] m_MaterialUnitAutoFillButton;
	
	/// <summary>
	/// Shown during FusionAnimation only for slots that hold a unit.
	/// </summary>
	[SerializeField]
	private GameObject[] m_MaterialUnitFusionVisualObjects;
	/// <summary>
	/// Seconds after ClearMaterialUnitsCoroutine starts at which each slot is emptied. For example,
	/// {0.2, 0.4, 0.6, 0.8} empties the slots one after another, giving a stagger.
	/// </summary>
	[SerializeField]
	private float[] m_MaterialUnitUsedUpTime;

	[SerializeField]
	private Animation m_UICameraAnimation;
	
	[SerializeField]
	private GameObject m_MaterialUnitsPanel;
	[SerializeField]
	private GameObject m_FusionVisualsRoot;
	[SerializeField]
	private GameObject m_BaseUnitParticle;
	[SerializeField]
	private GameObject m_LevelBarParticle;
	
	[SerializeField]
	private MaterialFusionArrows m_MaterialFusionArrows;
	[SerializeField]
	private UILabel m_ContextDescriptionLabel;
	[SerializeField]
	private FusionContextDescriptions m_ContextDescriptions;

	[SerializeField]
	private string m_FuseAudioName;
	[SerializeField]
	private string m_FuseSparksAudioName;

	/// <summary>
	/// Preview built from the base unit fused with the current materials. Level checks, target
	/// stats and slot visibility are all read from it.
	/// </summary>
	private AvailableUnit m_FuseTargetExample;

	[SerializeField]
	private UILabel m_FusionCostLabel;

	private AvailableUnit m_BaseUnitToFuse;
	
	/// <summary>
	/// The code assumes that each unit's index in this array equals its m_SlotID. Selections store
	/// m_SlotID values and read them back as indices, and the fused base is read back at its own
	/// m_SlotID.
	/// </summary>
	private AvailableUnit[] m_AvailableUnits;
	/// <summary>
	/// Set by OpenFusionScreen so that only the next OnShown creates the purchase funnel and plays
	/// the highlight. Returning from SelectUnitScreen finds it false.
	/// </summary>
	private bool m_OpenFusionScreenInitialised = false;
	private FuseUnitDelegate m_OnFuseCallback;
	
	/// <summary>
	/// Connector arrows for four slots in two pairs. A single visible slot in a pair shows its own
	/// arrow, and both visible show the pair arrow.
	/// </summary>
	[System.Serializable]
	private class MaterialFusionArrows
	{
		[SerializeField]
		public GameObject m_ArrowA;
		[SerializeField]
		public GameObject m_ArrowB;
		[SerializeField]
		public GameObject m_ArrowC;
		[SerializeField]
		public GameObject m_ArrowD;
		[SerializeField]
		public GameObject m_ArrowAB;
		[SerializeField]
		public GameObject m_ArrowCD;
	}

	[System.Serializable]
	private class FusionContextDescriptions
	{
		[SerializeField]
		public string m_ContextNormalLabel = "Label_FusionContextNormal";
		[SerializeField]
		public string m_ContextMaxLevelRarityLabel = "Label_FusionContextCannotFuseRarity";
		[SerializeField]
		public string m_ContextMaxLevelRankLabel = "Label_FusionContextCannotFuseRank";
		[SerializeField]
		public string m_ContextMaxLevelLabel = "Label_FusionContextCannotFuseMax";
	}

	public bool IsTutorial { private get; set; }
	
	/// <summary>
	/// This property and MaterialUnitsLevelRemainderPopup both return the same OkPopup, so the two
	/// messages share one popup.
	/// </summary>
	private OkCancelPopup NoUnitsFoundToFusePopup
	{
		get
		{
			return PopupManager.Get().OkPopup;
		}
	}
	
	private OkCancelPopup ConfirmFusionPopup
	{
		get
		{
			return PopupManager.Get().OkCancelPopup;
		}
	}

	private OkCancelPopup MaterialUnitsLevelRemainderPopup
	{
		get
		{
			return PopupManager.Get().OkPopup;
		}
	}
	
	private SpendHCPopup ConfirmFusionCoinsPopup
	{
		get
		{
			return PopupManager.Get().ConfirmSpendHCPopup;
		}
	}

	private BuyHCPopup BuyHCPopup
	{
		get
		{
			return PopupManager.Get().BuyHCPopup;
		}
	}
	
	/// <summary>
	/// One entry per material slot: an index into m_AvailableUnits, or -1 for an empty slot.
	/// </summary>
	private int[] m_SelectedMaterialUnits;
	/// <summary>
	/// The slot whose picker was opened last. OnMaterialUnitChosen and
	/// OnChosenMaterialUnitConfirmed write to and read this slot.
	/// </summary>
	private int m_SelectedMaterialUnitSlot = -1;

	/// <summary>
	/// Cached in Awake. m_LevelBarXPos is the bar position for zero progress, and m_LevelBarWidth
	/// is the distance to full progress.
	/// </summary>
	private ParticleSystem[] m_LevelBarParticles = null;
	private float m_LevelBarXPos;
	private float m_LevelBarWidth;
	private Transform m_LevelBarTransform;
	
	/// <summary>
	/// Handle to the sparks sound, so a later fusion does not start a second copy while the first
	/// is still alive, and so the sound can be stopped.
	/// </summary>
	private PoolableReference<AudioObject> m_PlayingAudio = null;

	/// <summary>
	/// The setter keeps m_BaseUnitInfo in step: a null value clears the display.
	/// </summary>
	private AvailableUnit BaseUnitToFuse
	{
		get { return m_BaseUnitToFuse; }
		set 
		{
			m_BaseUnitToFuse = value;
			if (value != null)
			{
				m_BaseUnitInfo.SetUnit(value);
			}
			else
			{
				m_BaseUnitInfo.ClearUnit();
			}
		}
	}
	
	/// <summary>
	/// Wires the click handlers for each slot, starts every slot empty and caches the level bar
	/// effect.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		int length = m_MaterialUnitInfo.Length;

		m_SelectedMaterialUnits = new int[m_MaterialUnitInfo.Length];

		for (int i = 0; i < length; ++i)
		{
			// A copy made on each pass, so that each lambda captures its own slot number rather
			// than the shared loop variable.
			int materialUnitSlot = i;
			
			UIEventListener.Get(m_MaterialUnitInfo[i].GetButton()).onClick += (a_Button) => OnMaterialUnitClicked(materialUnitSlot);

			UIEventListener.Get(m_MaterialUnitClearButton[i]).onClick += (a_Button) => OnMaterialUnitClearClicked(materialUnitSlot);
			m_MaterialUnitClearButton[i].SetActive(false);

			UIEventListener.Get(m_MaterialUnitAutoFillButton[i]).onClick += (a_Button) => OnMaterialUnitAutoFillClicked(materialUnitSlot);
			m_MaterialUnitAutoFillButton[i].SetActive(true);
			
			m_SelectedMaterialUnits[i] = -1;
		}
		
		UIEventListener.Get(m_FuseButton).onClick += OnFuseClicked;
		
		if (m_FillMaterialUnitsButton != null)
		{
			UIEventListener.Get(m_FillMaterialUnitsButton).onClick += OnAutoFillMaterialUnitsClicked;
		}

		// cache the fusion level bar
		m_LevelBarParticles = m_LevelBarParticle.GetComponentsInChildren<ParticleSystem>();
		m_LevelBarXPos = m_LevelBarParticle.transform.localPosition.x;
		m_LevelBarWidth = m_BaseUnitInfo.LevelBarWidth;
		m_LevelBarTransform = m_LevelBarParticle.transform;
	}

	/// <summary>
	/// Entry point used by the host before showing the screen. The order matters: the preview is
	/// built before the reset so that UpdateFusionScreen has m_FuseTargetExample to read.
	/// </summary>
	public void OpenFusionScreen(AvailableUnit a_BaseUnit, AvailableUnit[] a_AvailableUnits, FuseUnitDelegate a_FusionCallback)
	{
		BaseUnitToFuse = a_BaseUnit;
		m_AvailableUnits = a_AvailableUnits;
		m_OpenFusionScreenInitialised = true;
		m_OnFuseCallback = a_FusionCallback;
		
		UpdateFuseTargetExample();
		ResetFusionUIScreen();
	}
	
	/// <summary>
	/// Runs on the first show and again when coming back from SelectUnitScreen. The funnel is only
	/// verified on later shows, and the screen is always redrawn.
	/// </summary>
	protected override void OnShown()
	{
		PopupManager.Get().HideWaitingScreen();
		m_FusionVisualsRoot.SetActive(false);
		
		if (m_OpenFusionScreenInitialised)
		{
			m_PurchaseFunnel.CreateFunnel();
			m_BaseUnitInfo.PlayHighlightAnimation();
			m_OpenFusionScreenInitialised = false;
		}

		m_PurchaseFunnel.VerifyFunnelCreated();
		
		UpdateFusionScreen();
	}
	
	/// <summary>
	/// Empties every slot and hides the material panel when the base unit cannot be fused at all.
	/// </summary>
	private void ResetFusionUIScreen()
	{
		ClearMaterialUnits();
		m_MaterialUnitsPanel.SetActive(FusionFunctions.CanFuseUnit(BaseUnitToFuse));
		UpdateFusionScreen();
	}

	private void ClearMaterialUnits()
	{
		int length = m_SelectedMaterialUnits.Length;

		for (int i = 0; i < length; ++i)
		{
			SetMaterialUnit(i, -1);
		}
		
		UpdateFuseTargetExample();
		// Puts the base unit's own values back into the display after the preview is cleared.
		m_BaseUnitInfo.SetUnit(BaseUnitToFuse);
	}
	
	private bool HasMaterialUnits()
	{
		foreach (int item in m_SelectedMaterialUnits)
		{
			if (item >= 0)
			{
				return true;
			}	
		}
		
		return false;
	}

	/// <summary>
	/// Materials are passed as the compacted index list from GetMaterialUnitIndices.
	/// </summary>
	private int GetFusionCost()
	{
		return FusionFunctions.GetFusionCost(m_AvailableUnits, BaseUnitToFuse.m_SlotID, GetMaterialUnitIndices());
	}
	
	private void UpdateCostAndFusionButton()
	{
		bool canFuse = FusionFunctions.CanFuseUnit(BaseUnitToFuse);
		
		// The cost is 0 when the base cannot fuse, so the label shows 0 and the cost colour is
		// then driven by CanAffordWithCredits(0).
		int cost = canFuse ? GetFusionCost() : 0;
		m_FusionCostLabel.text = cost.ToString();

		// Fusing needs a fusable base, at least one material, and no tutorial lock set through
		// TutorialDisableButtons.
		UICommon.SetButtonEnabled(m_FuseButton, canFuse && HasMaterialUnits() && !m_HideFuseButton);
		UICommon.UpdateColor(m_FusionCostLabel, ElementStyle.NotEnoughCreditsColor, !Player.Get().CanAffordWithCredits(cost));
	}
	
	private void UpdateFusionScreen()
	{
		// Compares the preview level with the base's MaxLevel. For example, with a max of 30 and a
		// preview at 30, the fill buttons are disabled and empty slots lose their auto-fill
		// button; filled slots keep their clear button.
		bool maxLevel = GetFusionTargetLevel() >= BaseUnitToFuse.MaxLevel();
		UICommon.SetButtonEnabled(m_FillMaterialUnitsButton, !maxLevel);

		for (int i = 0; i < m_MaterialUnitInfo.Length; ++i)
		{
			bool materialUnitSet = m_MaterialUnitInfo[i].HasUnitSet;
			m_MaterialUnitAutoFillButton[i].SetActive(!maxLevel && !materialUnitSet);
			m_MaterialUnitClearButton[i].SetActive(materialUnitSet);
		}
		
		UpdateCostAndFusionButton();

		m_BaseUnitInfo.SetUnitPointSliderVisible(BaseUnitToFuse == m_FuseTargetExample);
		m_BaseUnitInfo.SetFusionTargetStats(BaseUnitToFuse, m_FuseTargetExample);

		UpdateMaterialUnitSlots();
		UpdateFusionContextDescription();
	}

	#region FusionUpdates
	/// <summary>
	/// Once the materials use up the remaining unit points, empty slots are hidden and filled slots
	/// stay. The fixed array of four supports at most four slots. For example, visibility
	/// {true,false,true,true} turns on ArrowA and ArrowCD only.
	/// </summary>
	private void UpdateMaterialUnitSlots()
	{
		// Can be zero or negative when the chosen materials already reach or pass the base's
		// MaxUnitPoints.
		int unitPointsLeftToMax = GetUnitPointsLeftToMaxPoints();

		bool[] visibleSlots = new bool[4];
		
		bool maxUnitPointsHasNotBeenReached = unitPointsLeftToMax > 0;
		{
			int numMaterialSlots = m_SelectedMaterialUnits.Length;
			for (int i = 0; i < numMaterialSlots; ++i)
			{
				bool display = maxUnitPointsHasNotBeenReached || (m_SelectedMaterialUnits[i] >= 0);
				m_MaterialUnitInfo[i].gameObject.SetActive(display);
				visibleSlots[i] = display;
			}
		}

		m_MaterialFusionArrows.m_ArrowA.SetActive(visibleSlots[0] && !visibleSlots[1]);
		m_MaterialFusionArrows.m_ArrowB.SetActive(!visibleSlots[0] && visibleSlots[1]);
		m_MaterialFusionArrows.m_ArrowC.SetActive(visibleSlots[2] && !visibleSlots[3]);
		m_MaterialFusionArrows.m_ArrowD.SetActive(!visibleSlots[2] && visibleSlots[3]);
		m_MaterialFusionArrows.m_ArrowAB.SetActive(visibleSlots[0] && visibleSlots[1]);
		m_MaterialFusionArrows.m_ArrowCD.SetActive(visibleSlots[2] && visibleSlots[3]);
	}

	/// <summary>
	/// Uses the normal text unless the base cannot fuse. In that case it uses the max-rarity text
	/// if the base is at max rarity, and otherwise the max-level text.
	/// </summary>
	private void UpdateFusionContextDescription()
	{
		string selectedContextText = m_ContextDescriptions.m_ContextNormalLabel;

		AvailableUnit baseUnitToFuse = BaseUnitToFuse;
		if (!FusionFunctions.CanFuseUnit(baseUnitToFuse))
		{
			if (FusionFunctions.IsUnitMaxRarityLevel(baseUnitToFuse))
			{
				selectedContextText = m_ContextDescriptions.m_ContextMaxLevelRarityLabel;
			}
			else
			{
				selectedContextText = m_ContextDescriptions.m_ContextMaxLevelLabel;
			}
		}
		
		m_ContextDescriptionLabel.localize.key = selectedContextText;
	}
	#endregion

	#region AvailableUnitSelectedCallbacks
	/// <summary>
	/// Opens the unit picker with this slot's current unit preselected and a filter that checks
	/// availability for this slot. The picked unit comes back through OnMaterialUnitChosen.
	/// </summary>
	private void OnMaterialUnitClicked(int a_MaterialUnitSlot)
	{
		m_SelectedMaterialUnitSlot = a_MaterialUnitSlot;
		int selectedMaterialUnitIndex = m_SelectedMaterialUnits[m_SelectedMaterialUnitSlot];

		SelectUnitScreen selectUnitScreen = OwnerMenu.GetScreen<SelectUnitScreen>();
		selectUnitScreen.OpenSelectUnitScreen(
			m_AvailableUnits,
			selectedMaterialUnitIndex,
			OnMaterialUnitChosen,
			((AvailableUnit a_Unit, out string a_Reason) => { return GetFusionAvailabilityState(a_Unit, a_MaterialUnitSlot, out a_Reason); }),
			string.Empty, 
			SelectUnitScreen.ESortingType.AscendingRarityAndLevel);

		OwnerMenu.GoToScreen(selectUnitScreen);
	}

	/// <summary>
	/// Only records the slot and updates its widgets. Callers must call UpdateFuseTargetExample
	/// afterwards, since the preview is not rebuilt here. A value of 0 or more must be a valid
	/// index into m_AvailableUnits.
	/// </summary>
	private void SetMaterialUnit(int a_MaterialSlot, int a_UnitSlotID)
	{
		m_SelectedMaterialUnits[a_MaterialSlot] = a_UnitSlotID;
		if (a_UnitSlotID >= 0)
		{
			m_MaterialUnitInfo[a_MaterialSlot].SetUnit(m_AvailableUnits[a_UnitSlotID]);
			m_MaterialUnitClearButton[a_MaterialSlot].SetActive(true);
			m_MaterialUnitAutoFillButton[a_MaterialSlot].SetActive(false);
		}
		else
		{
			m_MaterialUnitInfo[a_MaterialSlot].ClearUnit();
			m_MaterialUnitClearButton[a_MaterialSlot].SetActive(false);
			m_MaterialUnitAutoFillButton[a_MaterialSlot].SetActive(true);
		}
	}

	/// <summary>
	/// Only as current as the last call to UpdateFuseTargetExample.
	/// </summary>
	private int GetFusionTargetLevel()
	{
		return m_FuseTargetExample.Level;
	}
	
	/// <summary>
	/// Choosing the unit already in the slot does nothing. Otherwise the selection is applied at
	/// once. If the preview goes past the base's max level, the OK popup states the surplus before
	/// the refresh: for example, a max of 40 and a preview at 43 gives 3.
	/// </summary>
	private void OnMaterialUnitChosen(int a_UnitSlotID)
	{
		//if the chosen unit is different, update the fusion target
		if (m_SelectedMaterialUnits[m_SelectedMaterialUnitSlot] != a_UnitSlotID)
		{
			SetMaterialUnit(m_SelectedMaterialUnitSlot, a_UnitSlotID);
			UpdateFuseTargetExample();

			//if we're higher than the base unit's max level, notify that the select unit's yields will not be filled
			int maxBaseUnitLevel = BaseUnitToFuse.MaxLevel();
			int fusionTargetLevel = GetFusionTargetLevel();
			if (maxBaseUnitLevel < fusionTargetLevel)
			{
				MaterialUnitsLevelRemainderPopup.ActivateWithTitle(m_FusionMaterialRemainderTitleLabel, m_FusionMaterialRemainderLabel, m_ConfirmationOkLabel, OnChosenMaterialUnitConfirmed);
				int numRemainderMaterialLevels = fusionTargetLevel - maxBaseUnitLevel;
				// The placeholder is replaced after activation, in the popup's message label.
				MaterialUnitsLevelRemainderPopup.GetMessageLabelText().ReplacekeyWithString("Replace_VehicleLevels", numRemainderMaterialLevels.ToString());
			}
			else
			{
				OnChosenMaterialUnitConfirmed();
			}
		}
	}

	/// <summary>
	/// Runs straight away, or when the surplus popup's OK is pressed.
	/// </summary>
	private void OnChosenMaterialUnitConfirmed()
	{
		m_MaterialUnitInfo[m_SelectedMaterialUnitSlot].PlayHighlightAnimation();
		UpdateFusionScreen();
	}
	#endregion

	#region FuseClicked
	/// <summary>
	/// Splits the cost across credits, coins and hard currency from the player's balances. If any
	/// hard currency is needed, it tracks the funnel step and shows the spend popup; otherwise it
	/// shows the plain confirmation popup.
	/// </summary>
	private void OnFuseClicked(GameObject a_Button)
	{
		int fusionCost = GetFusionCost();

		int creditsAmount;
		int coinsAmount;
		int hcAmount = 0;
		CurrencyHelpers.CalculatePaymentCurrency(Player.Get().Credits, Player.Get().Coins, fusionCost, out creditsAmount, out coinsAmount, out hcAmount);
		if (hcAmount > 0)
		{
			m_PurchaseFunnel.Funnel.SetItemID("steel", hcAmount, null);
			m_PurchaseFunnel.Funnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Try_Spend);

			// Used for both cancel paths of the spend popup. It redraws the screen and cancels the
			// funnel, and the selections stay in place.
			Action cancelSpendHCDelegate = () =>
			{
				OnFuseCancel();
				m_PurchaseFunnel.CancelFunnel();
			};
			
			ConfirmFusionCoinsPopup.SetIcon(BaseUnitToFuse.m_UnitDefinition.m_Icon);

			// Confirming here passes true, so Complete_Purchase can be tracked only for fusions
			// paid partly in hard currency.
			UICommon.ShowSpendHardCurrencyPopup(
				m_PurchaseFunnel.Funnel,
				ConfirmFusionCoinsPopup,
				BuyHCPopup,
				fusionCost,
				() => { OnFuseConfirmed(true); },
				cancelSpendHCDelegate,
				cancelSpendHCDelegate
			);
		}
		else
		{
			ConfirmFusionPopup.ActivateWithTitle(m_ConfirmationTitleLabel, m_ConfirmationLabel, m_ConfirmationOkLabel, m_ConfirmationCancelLabel, 
				() => { OnFuseConfirmed(false); },
				OnFuseCancel, !IsTutorial);
		}
	}

	/// <summary>
	/// Only redraws the screen. The selected materials are kept.
	/// </summary>
	private void OnFuseCancel()
	{
		UpdateFusionScreen();
	}

	/// <summary>
	/// Drops empty slots. For example, {3,-1,7,-1} gives {3,7}.
	/// </summary>
	private int[] GetMaterialUnitIndices()
	{
		List<int> materialUnits = new List<int>();
		
		foreach (int unitIndex in m_SelectedMaterialUnits)
		{
			if (unitIndex >= 0)
			{
				materialUnits.Add(unitIndex);
			}
		}
		
		return materialUnits.ToArray();
	}

	/// <summary>
	/// Builds a separate AvailableUnit from the base before the callback, for the animation to
	/// start from. After the host calls back, the fused base is read from m_AvailableUnits at the
	/// same slot id. The waiting screen stays up until that call comes.
	/// </summary>
	private void OnFuseConfirmed(bool a_TrackCompletePurchase)
	{
		PopupManager.Get().ShowWaitingScreen();

		int[] selectedMaterialUnits = GetMaterialUnitIndices();
		
		AvailableUnit oldBaseUnit = new AvailableUnit(BaseUnitToFuse);
		m_OnFuseCallback.Invoke(BaseUnitToFuse.m_SlotID, selectedMaterialUnits, (a_NewlyCompletedChallenges) => 
		        {
			// Skips the completion step when ResetFunnelIfNeeded returns true.
			if (a_TrackCompletePurchase && !m_PurchaseFunnel.ResetFunnelIfNeeded())
			{
				m_PurchaseFunnel.Funnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Complete_Purchase);
			}

			PopupManager.Get().HideWaitingScreen();
			OwnerMenu.PlayerInfoBar.SetValuesFromPlayer(false);
			AvailableUnit newBaseUnit = m_AvailableUnits[BaseUnitToFuse.m_SlotID];
			
			StartCoroutine(FusionAnimation(oldBaseUnit, newBaseUnit, 
				() => 
				{
					OnFusionResultsOk(a_NewlyCompletedChallenges);
				})
			);
		});

	}

	/// <summary>
	/// Blocks input with an invisible waiting screen for the whole sequence. It fades the base and
	/// starts clearing the slots in parallel, waits, then sweeps the level bar from the old
	/// fractional level to the new one. It then stops the effects, waits for the root animation and
	/// the slot clearing, and finally shows the reward popup that calls a_Completed.
	/// </summary>
	private IEnumerator FusionAnimation(AvailableUnit a_OldBaseUnit, AvailableUnit a_NewBaseUnit, Action a_Completed)
	{
		PopupManager.Get().ShowInvisibleWaitingScreen();
		m_FusionVisualsRoot.SetActive(true);
		m_BaseUnitInfo.SetUnitPointSliderVisible(true);
		m_BaseUnitInfo.UpdateFusionBaseStats(a_OldBaseUnit, a_OldBaseUnit.NormalizedUnitPoints);

		//Play the sound
		AudioController.Play(m_FuseAudioName);

		for (int slot = 0; slot < m_SelectedMaterialUnits.Length; ++slot)
		{
			m_MaterialUnitFusionVisualObjects[slot].SetActive(m_SelectedMaterialUnits[slot] >= 0);
		}

		// fade in base unit visual
		m_BaseUnitInfo.PlayIconTweenColor(true);

		// start fade of material units
		Coroutine clearMaterialsCoroutine = StartCoroutine(ClearMaterialUnitsCoroutine());

		yield return new WaitForSeconds(m_DelayForBaseUnitAnimation);

		// fade out base unit visual
		m_BaseUnitInfo.PlayIconTweenColor(false);

		GameObject baseUnitParticle = null;
		Animation baseParticleAnim = null;

		// create a burst of particles at the sides
		if (m_BaseUnitParticle != null)
		{
			baseUnitParticle = NGUITools.AddChild(m_BaseUnitInfo.gameObject, m_BaseUnitParticle);
			foreach (ParticleSystem pS in baseUnitParticle.GetComponentsInChildren<ParticleSystem>())
			{
				pS.Play();
			}

			// The animation is started but frozen at speed 0, and its time is reset to 0 on every
			// frame of the sweep, so it holds on its first frame while the particles play.
			baseParticleAnim = baseUnitParticle.animation;
			baseParticleAnim.Play();
			foreach (AnimationState a in baseParticleAnim)
			{
				a.speed = 0.0f;
			}
		}

		// play the levelling up effect
		float fractionalLevelBase = a_OldBaseUnit.Level + a_OldBaseUnit.NormalizedUnitPoints;
		float fractionalLevelDelta = ((a_NewBaseUnit.Level + a_NewBaseUnit.NormalizedUnitPoints) - fractionalLevelBase);

		m_BaseUnitInfo.PlayLevelBarTweenColor(true);

		SetLevelBarEffectPosition(a_OldBaseUnit.NormalizedUnitPoints);

		for (int i = 0; i < m_LevelBarParticles.Length; ++i)
		{
			if (m_LevelBarParticles[i] != null)
			{
				m_LevelBarParticles[i].Play();
			}
		}

		// Starts the sparks sound only if no earlier sparks sound is still alive.
		if (m_PlayingAudio == null || m_PlayingAudio.Get() == null)
		{
			m_PlayingAudio = new PoolableReference<AudioObject>(AudioController.Play(m_FuseSparksAudioName));
		}
		
		float baseAnimTime = 0.0f;
		int lastLevel = a_OldBaseUnit.Level;
		while (baseAnimTime < m_BaseUnitAnimationDuration)
		{
			// move base unit level towards combined level
			baseAnimTime += Time.deltaTime;
			// Can slightly pass 1 on the last frame, because deltaTime overshoots. For example,
			// 1.52 s over 1.5 s gives about 1.013.
			float normalizedAnimationTime = baseAnimTime / m_BaseUnitAnimationDuration;
			float fractionalLevel = fractionalLevelBase + fractionalLevelDelta * normalizedAnimationTime;

			// Continuing the example, halfway gives 6.375: level 6, points 0.375. The floor moving
			// from 5 to 6 triggers the level-up animation once.
			int level = Mathf.FloorToInt(fractionalLevel);
			float normalizedUnitPoints = fractionalLevel - level;

			// Writes to the snapshot copy, not to the unit in m_AvailableUnits.
			a_OldBaseUnit.Level = level;
			a_OldBaseUnit.NormalizedUnitPoints = normalizedUnitPoints;

			m_BaseUnitInfo.SetFusionTargetStats(a_OldBaseUnit, a_NewBaseUnit);

			SetLevelBarEffectPosition(normalizedUnitPoints);

			if (lastLevel != level)
			{
				lastLevel = level;
				m_BaseUnitInfo.PlayLevelUpAnimation();
			}
			
			m_BaseUnitInfo.UpdateFusionBaseStats(a_OldBaseUnit, normalizedUnitPoints);

			if (baseParticleAnim != null)
			{
				foreach (AnimationState a in baseParticleAnim)
				{
					a.normalizedTime = 0.0f;
				}
			}
			yield return null;
		}

		m_BaseUnitInfo.PlayLevelBarTweenColor(false);
		for (int i = 0; i < m_LevelBarParticles.Length; ++i)
		{
			if (m_LevelBarParticles[i] != null)
			{
				m_LevelBarParticles[i].Stop();
			}
		}

		if (baseUnitParticle != null)
		{
			Destroy(baseUnitParticle);
		}

		if (m_PlayingAudio != null)
		{
			AudioObject audioObj = m_PlayingAudio.Get();
			if (audioObj != null)
				audioObj.Stop();
		}

		// Waits for the root object's animation, if it has one, to finish before hiding the
		// visuals.
		Animation rootAnim = m_FusionVisualsRoot.animation;
		if (rootAnim != null)
		{
			// animate the fusion burst and literal combining of the two units
			while (rootAnim.isPlaying)
			{
				yield return null;
			}
		}

		// hide the animation root again
		m_FusionVisualsRoot.SetActive(false);

		// ensure material units are cleared - if this has not completed yet then ensure it is complete before popup is shown
		yield return clearMaterialsCoroutine;

		// Through the setter, this also shows the fused unit in m_BaseUnitInfo.
		BaseUnitToFuse = a_NewBaseUnit;

		if (m_UICameraAnimation != null)
		{
			// Rewinds the camera animation to its first frame and samples it, so the camera rests
			// in its starting pose after the shakes started in ClearMaterialUnitsCoroutine.
			foreach (AnimationState state in m_UICameraAnimation)
			{
				state.normalizedTime = 0.0f;
			}
			m_UICameraAnimation.Sample();
			m_UICameraAnimation.Stop();
		}

		PopupManager.Get().HideInvisibleWaitingScreen();
		PopupManager.Get().RewardPopup.Activate(BaseUnitToFuse, m_FusionResultTitleLabel, false, a_Completed);
		Utils.SafeCall(OnFusionPopupShown);
	}

	/// <summary>
	/// Moves the effect along the bar. For example, a start x of 10, a width of 200 and progress
	/// 0.375 give x = 85.
	/// </summary>
	private void SetLevelBarEffectPosition(float a_NormalizedPos)
	{
		m_LevelBarTransform.localPosition = new Vector3(
			m_LevelBarXPos + a_NormalizedPos * m_LevelBarWidth,
			m_LevelBarTransform.localPosition.y,
			m_LevelBarTransform.localPosition.z
		);
	}
	
	/// <summary>
	/// Simple animation that clears material units with a stagger
	/// </summary>
	private IEnumerator ClearMaterialUnitsCoroutine()
	{
		// Counts the filled slots, then on each frame adds deltaTime and empties every filled slot
		// whose used-up time has passed. Each clear restarts the camera animation. The loop ends
		// once the count reaches zero; with no filled slots it ends at once.
		int numMaterialUnits = m_SelectedMaterialUnits.Length;
		int numMaterialsToClear = 0;
		{
			for (int i = 0; i < numMaterialUnits; ++i)
			{
				if (m_SelectedMaterialUnits[i] >= 0)
					numMaterialsToClear += 1;
			}
		}
		
		float time = 0.0f;
		while (numMaterialsToClear > 0)
		{
			time += Time.deltaTime;
			for (int i = 0; i < numMaterialUnits; ++i)
			{
				if (m_SelectedMaterialUnits[i] >= 0 && m_MaterialUnitUsedUpTime[i] <= time)
				{
					SetMaterialUnit(i, -1);
					numMaterialsToClear--;

					if (m_UICameraAnimation != null)
					{
						m_UICameraAnimation.Stop();
						m_UICameraAnimation.Play();
					}
				}
			}
			yield return null;
		}

		// All slots are empty here, so the preview becomes a plain copy of the base unit.
		UpdateFuseTargetExample();
	}
	#endregion

	#region MaterialUnitSlotCallbacks
	/// <summary>
	/// Empties the slot, rebuilds the preview and redraws.
	/// </summary>
	private void OnMaterialUnitClearClicked(int a_MaterialSlot)
	{
		SetMaterialUnit(a_MaterialSlot, -1);
		UpdateFuseTargetExample();
		
		UpdateFusionScreen();
	}
	
	/// <summary>
	/// Fills just this slot with the lowest-level unit that can be picked automatically, without
	/// checking the remaining unit points. If none is found, the shared OK popup opens.
	/// </summary>
	private void OnMaterialUnitAutoFillClicked(int a_MaterialSlot)
	{
		AvailableUnit materialUnit = null;
		AutoFillMaterialUnitOnSlot(a_MaterialSlot, out materialUnit);

		UpdateFuseTargetExample();

		if (materialUnit == null)
		{
			NoUnitsFoundToFusePopup.ActivateWithTitle(m_NoUnitsFoundToFuseMessageTitleLabel, m_NoUnitsFoundToFuseMessageLabel, m_NoUnitsFoundToFuseOkLabel, null);
		}

		UpdateFusionScreen();
	}
	#endregion

	private void OnFusionResultsOk(List<ChallengeProgress> a_NewlyCompletedChallenges)
	{
		Utils.SafeCall(OnFusionResultsClosed);
		UICommon.SetButtonEnabled(BackButton, true);
		ResetFusionUIScreen();			
		Popups.ShowChallengeCompletePopups(a_NewlyCompletedChallenges);
	}
	
	#region Helpers
	private int GetUnitPointsLeftToMaxPoints()
	{
		return BaseUnitToFuse.MaxUnitPoints() - BaseUnitToFuse.UnitPoints - GetMaterialUnitPoints();
	}

	private int GetMaterialUnitPoints()
	{
		int materialUnitPoints = 0;
		
		int numMaterialUnits = m_SelectedMaterialUnits.Length;
		for (int i = 0; i < numMaterialUnits; ++i)
		{
			int materialUnitIndex = m_SelectedMaterialUnits[i];
			if (materialUnitIndex >= 0)
			{
				materialUnitPoints += m_AvailableUnits[materialUnitIndex].MaterialUnitPoints;
			}
		}
		
		return materialUnitPoints;
	}
	
	/// <summary>
	/// Keeps the lowest level found; on a tie, the earlier unit stays because the comparison is
	/// strict. Passing -1 as the slot means units already in any material slot are skipped.
	/// </summary>
	private AvailableUnit GetAutoFillUnit()
	{
		//find a unit to be auto filled from the unit list
		AvailableUnit autoFillUnit = null;
		for (int i = 0; i < m_AvailableUnits.Length; ++i)
		{
			AvailableUnit unit = m_AvailableUnits[i];
		
			if (unit != null && CanUnitBeAutoSelectedAsMaterial(unit, -1))
			{
				if (autoFillUnit == null || unit.Level < autoFillUnit.Level)
				{
					autoFillUnit = unit;
					if (autoFillUnit.Level == 1) //we do not need to check for units with lower level then one
					{
						break;
					}
				}
			}
		}

		return autoFillUnit;
	}

	/// <summary>
	/// Returns false, and sets a_FilledUnit to null, when no candidate exists.
	/// </summary>
	private bool AutoFillMaterialUnitOnSlot(int a_Index, out AvailableUnit a_FilledUnit)
	{
		a_FilledUnit = GetAutoFillUnit();
		if (a_FilledUnit == null)
		{
			return false;
		}
		
		SetMaterialUnit(a_Index, a_FilledUnit.m_SlotID);
		m_MaterialUnitInfo[a_Index].PlayHighlightAnimation();

		return true;
	}
	
	/// <summary>
	/// Fills empty slots in order while unit points remain, subtracting each filled unit's points,
	/// and stops at the first slot with no candidate. For example, with 100 points left and units
	/// worth 60, two slots fill (40, then -20) and the loop ends. Each fill is recorded at once, so
	/// the next search skips it.
	/// </summary>
	private void OnAutoFillMaterialUnitsClicked(GameObject a_Button)
	{
		int unitPointsLeftToMax = GetUnitPointsLeftToMaxPoints();

		int numMaterialSlots = m_SelectedMaterialUnits.Length;
		AvailableUnit autoFillUnit = null;

		bool filledUnits = false;

		for (int i = 0; i < numMaterialSlots && unitPointsLeftToMax > 0; ++i)
		{
			if (m_SelectedMaterialUnits[i] < 0)
			{
				if (AutoFillMaterialUnitOnSlot(i, out autoFillUnit))
				{
					filledUnits = true;
					unitPointsLeftToMax -= autoFillUnit.MaterialUnitPoints;
				}
				else
				{
					break;
				}
			}
		}
		
		UpdateFuseTargetExample();

		if (!filledUnits)
		{
			NoUnitsFoundToFusePopup.ActivateWithTitle(m_NoUnitsFoundToFuseMessageTitleLabel, m_NoUnitsFoundToFuseMessageLabel, m_NoUnitsFoundToFuseOkLabel, null);
		}
		
		UpdateFusionScreen();
	}

	/// <summary>
	/// Drops the fuse callback and the funnel and empties the slots before leaving the screen.
	/// </summary>
	public override void BackPressed()
	{
		m_OnFuseCallback = null;
		m_PurchaseFunnel.ClearFunnel();

		ClearMaterialUnits();
		OwnerMenu.GoToPreviousScreen();
		
		if (m_UICameraAnimation != null)
		{
			m_UICameraAnimation.Stop();
		}
	}
	
	#endregion
	#region AvailableUnitSelectable
	
	/// <summary>
	/// Checks if a unit can be picked automatically as a material unit.
	/// </summary>
	/// <param name="a_Unit"> the unit we consider</param>
	/// <returns> True if we can select the unit, false if we can't. </returns>
	private bool CanUnitBeAutoSelectedAsMaterial(AvailableUnit a_Unit, int a_MaterialSlot)
	{
		bool baseCanSelect = a_Unit.Rarity == 0 && CanUnitBeSelectedAsMaterial(a_Unit, a_MaterialSlot);
		return baseCanSelect;
	}
	
	/// <summary>
	/// Checks if unit can be selected as material unit.
	/// </summary>
	/// <param name="a_AvailableUnit"> the available unit.</param>
	/// <returns>True if the unit can be selected, false if not.</returns>
	private bool CanUnitBeSelectedAsMaterial(AvailableUnit a_AvailableUnit, int a_SelectedSlot)
	{
		string reason;
		return GetFusionAvailabilityState(a_AvailableUnit, a_SelectedSlot, out reason) == UnitAvailabilityState.EState.AVAILABLE;
	}
	
	/// <summary>
	/// Gets the availability of a unit as a material unit.
	/// </summary>
	/// <returns>The fusion availability state.</returns>
	private UnitAvailabilityState.EState GetFusionAvailabilityState(AvailableUnit a_AvailableUnit, int a_SelectedSlot, out string a_Reason)
	{
		a_Reason = string.Empty;
		
		if (IsFusionBaseUnit(a_AvailableUnit))
		{
			a_Reason = m_UnitIsBaseLabel;
			return UnitAvailabilityState.EState.NOT_AVAILABLE;
		}
		if (IsAlreadySelectedAsMaterial(a_AvailableUnit, a_SelectedSlot))
		{
			if (a_AvailableUnit.m_SlotID == a_SelectedSlot)
			{
				a_Reason = m_UnitIsSelectedLabel;
			}
			else
			{
				a_Reason = m_UnitIsOtherMaterialLabel;
			}
			return UnitAvailabilityState.EState.NOT_AVAILABLE;
		}
		
		return UnitAvailabilityState.GetStandardUnitAvailability(a_AvailableUnit, out a_Reason);
	}
	
	/// <summary>
	/// Tests whether an AvailableUnit is the base fusion unit.
	/// </summary>
	/// <param name="a_AvailableUnit">the unit.</param>
	/// <returns>True if the unit is the fusion target. False otherwise.</returns>
	private bool IsFusionBaseUnit(AvailableUnit a_AvailableUnit)
	{
		return a_AvailableUnit == BaseUnitToFuse;
	}
	
	/// <summary>
	/// Tests whether an AvailableUnit is a unit that should be added to the fusion base unit.
	/// </summary>
	/// <param name="a_AvailableUnit">the unit.</param>
	/// <returns>True if the unit is a material unit. False otherwise.</returns>
	private bool IsAlreadySelectedAsMaterial(AvailableUnit a_AvailableUnit, int a_SelectedSlot)
	{
		int numUnitSlots = m_SelectedMaterialUnits.Length;
		for (int i = 0; i < numUnitSlots; ++i)
		{
			AvailableUnit currentUnit = null;
			if (m_SelectedMaterialUnits[i] >= 0)
			{
				currentUnit = m_AvailableUnits[m_SelectedMaterialUnits[i]];

				if (a_AvailableUnit == currentUnit)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	#endregion
	
	/// <summary>
	/// Starts from a new unit built from the base on every call, so FuseWith results do not pile up
	/// across calls. With no materials, the preview matches the base.
	/// </summary>
	private void UpdateFuseTargetExample()
	{
		m_FuseTargetExample = new AvailableUnit(BaseUnitToFuse);
		List<AvailableUnit> materialUnits = new List<AvailableUnit>();
		
		foreach (int materialIndex in m_SelectedMaterialUnits)
		{
			if (materialIndex >= 0)
			{
				materialUnits.Add(m_AvailableUnits[materialIndex]);
			}
		}
		
		if (materialUnits.Count > 0)
		{
			m_FuseTargetExample.FuseWith(materialUnits);
		}
	}

	/// <summary>
	/// m_HideFuseButton is kept so that UpdateCostAndFusionButton does not re-enable the fuse
	/// button while the tutorial lock is on.
	/// </summary>
	public void TutorialDisableButtons(bool a_Back, bool a_Fuse)
	{
		UICommon.SetButtonEnabled(BackButton, !a_Back);
		
		UICommon.SetButtonEnabled(m_FuseButton, !a_Fuse);
		m_HideFuseButton = a_Fuse;
	}

	/// <summary>
	/// The host must call a_FusionProcessed when the fusion is done. That call resumes the screen,
	/// and its challenge list is shown after the reward popup closes.
	/// </summary>
	public delegate void FuseUnitDelegate(int a_BaseUnitIndex, int[] a_MaterialUnitIndices, Action<List<ChallengeProgress>> a_FusionProcessed);

	private readonly AnalyticsPurchaseFunnelHelper m_PurchaseFunnel = new AnalyticsPurchaseFunnelHelper(AnalyticsPurchaseFunnel.ESource.Fusion);
	/// <summary>
	/// Set only through TutorialDisableButtons.
	/// </summary>
	private bool m_HideFuseButton = false;
}
