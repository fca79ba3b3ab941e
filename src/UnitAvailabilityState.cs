/*
 * Shows a unit item's availability on screen and provides standard predicates that decide it from
 * the player's attack squad and base use. A predicate matching AvailableDelegate returns a state
 * plus a reason string. SetState turns these into active nodes, a reason label and a name colour.
 * AvailableUnitList calls the predicate and then SetState for each shown unit.
 */
using System;
using UnityEngine;

public class UnitAvailabilityState : MonoBehaviour
{
  public enum EState
  {
    AVAILABLE = 0, USED_IN_BASE_AVAILABLE = 1, NOT_AVAILABLE = 2,
  }

  /// <summary>
  /// The reason is later assigned as a label's localisation key and may be empty.
  /// </summary>
  public delegate EState AvailableDelegate(AvailableUnit a_Unit, out string a_LocalisedFailureReason);

  [SerializeField] private GameObject m_NodeToActivateWhenUnavailable = null;
  [SerializeField] private GameObject m_NodeToDeactivateWhenUnavailable = null;
  [SerializeField] private GameObject m_NodeToActivateWhenUsedInBase = null;
  [SerializeField] private UILabel m_UnavailableReasonLabel;
  [SerializeField] private UILabel m_UsedInBaseLabel;
  [SerializeField] private UILabel m_UnitName;
  [SerializeField] private ElementStyle m_UnitNameStyle;
  [SerializeField] static private string m_UnitInAttackSquadLabel = "Label_UnitInAttack";

  /// <summary>
  /// Exactly one node of the unavailable pair is active, and the used-in-base node shows only for
  /// USED_IN_BASE_AVAILABLE. Both available states reapply the name style, while NOT_AVAILABLE sets
  /// the unavailable colour instead.
  /// </summary>
  public void SetState(EState a_State, string a_LocalisedUnavailableReason = null)
  {
    m_NodeToActivateWhenUnavailable.SetActive(a_State == EState.NOT_AVAILABLE);
    m_NodeToDeactivateWhenUnavailable.SetActive(a_State != EState.NOT_AVAILABLE);

    m_NodeToActivateWhenUsedInBase.SetActive(a_State == EState.USED_IN_BASE_AVAILABLE);

    switch (a_State)
    {
      case EState.AVAILABLE:
        {
          m_UnitNameStyle.ApplyStyle();
          break;
        }
      case EState.USED_IN_BASE_AVAILABLE:
        {
          m_UnitNameStyle.ApplyStyle();
          SetReason(m_UsedInBaseLabel, a_LocalisedUnavailableReason);
          break;
        }
      case EState.NOT_AVAILABLE:
        {
          SetReason(m_UnavailableReasonLabel, a_LocalisedUnavailableReason);
          m_UnitName.color = ElementStyle.VehicleUnavailableColor;
          break;
        }
    }
  }

  private static void SetReason(UILabel a_Label, string a_Reason)
  {
    // A null or empty reason, or a missing label, leaves the label's previous key in place.
    if (!String.IsNullOrEmpty(a_Reason) && a_Label != null)
    {
      a_Label.localize.key = a_Reason;
    }
  }

  /// <summary>
  /// Treats units in the squad or in the base alike: both are usable but marked, with the district
  /// of the unit's slot as the reason. Every other unit is AVAILABLE with an empty reason.
  /// </summary>
  public static EState GetUnitAvailabilityForMissionSquad(AvailableUnit a_AvailableUnit, out string a_Reason)
  {
    if (Player.Get().IsUnitInAttackSquad(a_AvailableUnit) || Player.Get().IsUnitUsedInBase(a_AvailableUnit))
    {
      a_Reason = GetDistrictIDStringForUnit(a_AvailableUnit);
      return EState.USED_IN_BASE_AVAILABLE;
    }

    a_Reason = String.Empty;
    return EState.AVAILABLE;
  }

  public static EState GetStandardUnitAvailability(AvailableUnit a_AvailableUnit, out string a_Reason)
  {
    return GetStandardUnitAvailability(a_AvailableUnit, out a_Reason, null);
  }

  /// <summary>
  /// Checks run in order. A unit in the attack squad is NOT_AVAILABLE even if it is also used in
  /// the base. A base unit is marked with its district. Only the remaining units reach the optional
  /// delegate, whose state and reason are returned unchanged.
  /// </summary>
  public static EState GetStandardUnitAvailability(AvailableUnit a_AvailableUnit, out string a_Reason, AvailableDelegate a_AvailabilityDelegate)
  {
    if (Player.Get().IsUnitInAttackSquad(a_AvailableUnit))
    {
      a_Reason = m_UnitInAttackSquadLabel;
      return EState.NOT_AVAILABLE;
    }

    if (Player.Get().IsUnitUsedInBase(a_AvailableUnit))
    {
      a_Reason = GetDistrictIDStringForUnit(a_AvailableUnit);
      return EState.USED_IN_BASE_AVAILABLE;
    }

    if (a_AvailabilityDelegate != null)
    {
      return a_AvailabilityDelegate(a_AvailableUnit, out a_Reason);
    }

    a_Reason = String.Empty;
    return EState.AVAILABLE;
  }

  public static string GetDistrictIDStringForUnit(AvailableUnit a_Unit)
  {
    // Maps the unit's slot to its district, then the district to a string ID used as the reason
    // key.
    return DistrictHelper.DistrictIDToStringID(BaseEditorFunctions.GetDistrictForSlot(a_Unit.m_SlotID));
  }
}
