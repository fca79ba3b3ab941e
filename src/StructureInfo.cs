/*
 * Fills one structure's card in a build menu and marks whether it can be placed. SetStructure
 * picks one of three stat panels from the structure type and fills in the name, description, level
 * icon, icons, district cost and built-versus-max count. SetAvailable then updates every child
 * enable/disable node, the input collider and the label colours for a placement state, using
 * StructurePlacementToStringID for the reason text. It relies on the child nodes and styles cached
 * in Awake. GetColliderEventListener exposes the collider's listener so callers can react to input
 * on the card.
 */
using System;
using UnityEngine;

public class StructureInfo : MonoBehaviour {
	#region Public And Private Types
	/// <summary>
	/// Outcome passed to SetAvailable. Only OK enables the collider. RankTooLow uses the rank
	/// label, and any other non-OK value uses the cannot-build label.
	/// </summary>
	public enum EStructurePlacementState
	{
		OK,
		MaxStructuresReached,
		NoValidPosition,
		RankTooLow
	}

	/// <summary>
	/// Only InsufficientSoftCurrency changes anything in SetStructure: it recolours the cost label,
	/// while the other values keep the style's colour.
	/// </summary>
	public enum ESoftCurrencyStatus
	{
		EnoughSoftCurrency,
		InsufficientSoftCurrency,
		DontCare
	}

	private enum EStatkind {
		Attack,
		Capacity,
		None
	}
	#endregion


	#region Private Data Members
	[SerializeField] UILabel m_StructureName;
	[SerializeField] UITexture m_Icon;
	[SerializeField] UITexture m_UnavailableIcon;
	[SerializeField] UISprite m_LevelIcon;

	[SerializeField] Animation m_HighlightAnimation;
	[SerializeField] UITweenTargetColor[] m_HighlightTweenColors;

	[SerializeField] GameObject m_UIDefenseAttack;
	[SerializeField] UILabel m_DefenseAttackStatDefence;
	[SerializeField] UILabel m_DefenseAttackStatAttack;
	[SerializeField] GameObject m_UIDefenseOnly;
	[SerializeField] UILabel m_DefenseOnlyStatDefence;
	[SerializeField] GameObject m_UISilo;
	[SerializeField] UILabel m_SiloStatDefence;
	[SerializeField] UILabel m_SiloStatCapacity;
	[SerializeField] UILabel m_Description;

	[SerializeField] UILabel m_BuildCost;
	[SerializeField] UISprite m_CreditsIcon;
	
	[SerializeField] GameObject m_Collider;
	[SerializeField] UILabel m_BuiltThisDistrict;
	[SerializeField] UILabel m_CannotBuildReason;
	[SerializeField] UILabel m_RankRequiredLabel;
	
	/// <summary>
	/// Collected once in Awake, then each node is handed the placement state in SetAvailable.
	/// </summary>
	private StructurePlacementEnableDisable[] m_EnableDisableNodes;
	/// <summary>
	/// Cached so SetAvailable can restore the name's normal look after an unavailable colour; Awake
	/// reads m_StructureName without a null check.
	/// </summary>
	private ElementStyle m_StructureNameStyle;
	private ElementStyle m_BuiltThisDistrictStyle;
	#endregion

	#region MonoBehaviour Methods
	private void Awake()
	{
		// Passing true also collects inactive children, so nodes hidden at startup still receive
		// state updates.
		m_EnableDisableNodes = GetComponentsInChildren<StructurePlacementEnableDisable>(true);
		m_StructureNameStyle = m_StructureName.GetComponent<ElementStyle>();

		// The built-this-district style is cached whenever that label exists; SetAvailable's OK
		// path skips it when the label is missing.
		if (m_BuiltThisDistrict != null)
		{
			m_BuiltThisDistrictStyle = m_BuiltThisDistrict.GetComponent<ElementStyle>();
		}
	}
	#endregion

	#region Public Methods
	public void SetStructure(GameData.StructureDefinition a_Structure, int a_DistrictID, ESoftCurrencyStatus a_CurrencyStatus)
	{
		UICommon.SetWidgetVisible(m_StructureName, true);
		UICommon.SetWidgetVisible(m_Icon, true);		

		// At most one flag becomes true. UnitSlot and unexpected types leave all three false, so
		// every stat panel is hidden.
		bool showAttackAndDefence = false;
		bool showDefenceOnly = false;
		bool showSilo = false;
		switch(a_Structure.m_StructureType)
		{
			case GameData.EStructureType.Silo:
			{
				showSilo = true;
				if(m_SiloStatDefence != null)
				{
					m_SiloStatDefence.localize.ReplacekeyWithString("Label_DefenseValue", UICommon.GetUIDefenseValue(a_Structure.m_HitPoints).ToString());
				}
				if(m_SiloStatCapacity != null)
				{
					// N0 adds digit grouping and drops decimals, so a capacity of 12500 shows as
					// 12,500 under an English culture.
					m_SiloStatCapacity.localize.ReplacekeyWithString("Label_AttackValue", a_Structure.m_Capacity.ToString("N0"));
				}
			}
			break;

			case GameData.EStructureType.Roadblock:
			{
				showAttackAndDefence = true;
				if(m_DefenseAttackStatDefence != null)
				{
					m_DefenseAttackStatDefence.localize.ReplacekeyWithString("Label_DefenseValue", UICommon.GetUIDefenseValue(a_Structure.m_HitPoints).ToString());
				}
				if(m_DefenseAttackStatAttack != null)
				{
					m_DefenseAttackStatAttack.localize.ReplacekeyWithString("Label_AttackValue", UICommon.GetUIAttackValue(a_Structure.m_Damage).ToString());
				}
			}
			break;

			case GameData.EStructureType.Turret:
			{
				showAttackAndDefence = true;
				if(m_DefenseAttackStatDefence != null)
				{
					m_DefenseAttackStatDefence.localize.ReplacekeyWithString("Label_DefenseValue", UICommon.GetUIDefenseValue(a_Structure.m_HitPoints).ToString());
				}
				if(m_DefenseAttackStatAttack != null)
				{
					m_DefenseAttackStatAttack.localize.ReplacekeyWithString("Label_AttackValue", UICommon.GetUIAttackValue(a_Structure.m_Damage).ToString());
				}
			}
			break;

			// Generators and walls share the defence-only panel and show no attack value.
			case GameData.EStructureType.Generator:
			case GameData.EStructureType.Wall:
			{
				showDefenceOnly = true;
				if(m_DefenseOnlyStatDefence != null)
				{
					m_DefenseOnlyStatDefence.localize.ReplacekeyWithString("Label_DefenseValue", UICommon.GetUIDefenseValue(a_Structure.m_HitPoints).ToString());
				}
			}
			break;
		
			case GameData.EStructureType.UnitSlot:
			break;
			
			default:
				Debug.LogError(string.Format("Unexpected structure type: '{0}'", a_Structure.m_StructureType));
			break;
		}

		// Panels are toggled after the switch so a reused card hides whichever panel the previous
		// structure needed.
		if (m_UIDefenseAttack != null)
		{
			m_UIDefenseAttack.SetActive(showAttackAndDefence);
		}

		if (m_UIDefenseOnly != null)
		{
			m_UIDefenseOnly.SetActive(showDefenceOnly);
		}

		if (m_UISilo != null)
		{
			m_UISilo.SetActive(showSilo);
		}

		if (m_StructureName != null)
		{
			m_StructureName.localize.key = a_Structure.m_LocalisedLabel;
		}

		if (m_Description != null)
			m_Description.localize.key = a_Structure.m_LocalisedDescription;			
		

		if (m_LevelIcon != null)
		{
			m_LevelIcon.spriteName = GameData.GetStructureLevelIcon(a_Structure.m_Level);
			m_LevelIcon.MakePixelPerfect();
		}

		UICommon.LoadAndSetTexture(m_Icon, a_Structure.m_Icon, true);
		UICommon.LoadAndSetTexture(m_UnavailableIcon, a_Structure.m_Icon, true);

		if (m_BuildCost != null)
		{
			// Cost depends on the district. ApplyStyle resets the colour before the red check, so
			// a card that was red earlier returns to normal when credits suffice.
			m_BuildCost.text = a_Structure.GetCostForDistrict(a_DistrictID).ToString("N0");			
			m_BuildCost.GetComponent<ElementStyle>().ApplyStyle();
	
			if (a_CurrencyStatus == ESoftCurrencyStatus.InsufficientSoftCurrency)
			{
				m_BuildCost.color = ElementStyle.NotEnoughCreditsColor;
			}
		}

		if(m_BuiltThisDistrict != null)
		{
			// Counts existing structures of this type in the district through the Player
			// singleton. For example, 2 built with a limit of 3 fills the placeholders with 2 and
			// 3.
			int CurrentAmount = Player.Get().GetDistrict(a_DistrictID).GetStructureCount(a_Structure.m_StructureType);
			int MaxAmount = a_Structure.m_MaxAllowedPerDistrict;
			m_BuiltThisDistrict.localize.ReplacekeyWithString("Replace_Value", CurrentAmount.ToString());
			m_BuiltThisDistrict.localize.ReplacekeyWithString("Replace_MaxValue", MaxAmount.ToString());
		}
	}
	
	public void PlayHighlightAnimation()
	{
		if (m_HighlightAnimation != null)
		{
			m_HighlightAnimation.Play();
		}

		// The array is iterated without a null check, unlike the optional animation above.
		foreach(UITweenTargetColor tweener in m_HighlightTweenColors)
		{
			// A per-iteration copy is captured so each completion callback reverses its own
			// tweener. Each tweener plays forward, then back when it finishes.
			UITweenTargetColor tweener_local = tweener;
			(tweener).Play(true, () =>
			{
				tweener_local.Play(false, null);
			});
		}
	}

	public void SetAvailable(EStructurePlacementState a_State, int a_UnlockRank)
	{		
		Array.ForEach(m_EnableDisableNodes, (StructurePlacementEnableDisable node) =>{ node.UpdateForState(a_State); });
		bool available = (a_State == EStructurePlacementState.OK);

		// Non-OK states disable the collider, so the card stops raising events through the
		// listener from GetColliderEventListener.
		m_Collider.collider.enabled = available;

		// If the rank label is missing, RankTooLow falls through to the else branch and puts the
		// rank key on the cannot-build label instead, without the rank number.
		if (a_State == EStructurePlacementState.RankTooLow && m_RankRequiredLabel != null)
		{
			m_RankRequiredLabel.localize.key = StructurePlacementToStringID(a_State);
			m_RankRequiredLabel.localize.ReplacekeyWithString("Replace_RankRequired", a_UnlockRank.ToString());
		}
		else if (!available && m_CannotBuildReason != null)
		{
			m_CannotBuildReason.localize.key = StructurePlacementToStringID(a_State);
		}

		if (!available)
		{
			m_StructureName.color = ElementStyle.StructureUnavailableColor;
			if (m_CannotBuildReason != null)
			{
				m_CannotBuildReason.color = ElementStyle.NotEnoughCreditsColor;
			}
			if (m_BuiltThisDistrict != null)
			{
				m_BuiltThisDistrict.color = ElementStyle.NotEnoughCreditsColor;
			}
		}
		else
		{
			// Restores the colours cached in Awake, undoing any unavailable colouring from an
			// earlier call.
			if (m_BuiltThisDistrictStyle != null)
			{
				m_BuiltThisDistrictStyle.ApplyStyle();
			}
			m_StructureNameStyle.ApplyStyle();
		}
	}

	public UIEventListener GetColliderEventListener()
	{
		return (UIEventListener.Get(m_Collider));
	}	
	#endregion

	#region Private Methods
	/// <summary>
	/// Maps a state to a localisation key. OK and any unlisted state return an empty string, though
	/// SetAvailable only asks for non-OK states.
	/// </summary>
	private string StructurePlacementToStringID(EStructurePlacementState a_State)
	{
		string strID = string.Empty;

		switch(a_State)
		{
		case EStructurePlacementState.MaxStructuresReached:
			strID = "Label_CannotBuildStructureReasonMax";
			break;
		case EStructurePlacementState.NoValidPosition:
			strID = "Label_CannotBuildStructureReasonSpace";
			break;
		case EStructurePlacementState.RankTooLow:
			strID = "Label_RankRequired";
			break;
		default:
			break;
		}

		return (strID);			
	}
	#endregion
}
