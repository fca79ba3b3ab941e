/*
 * Switches a turret between its normal and disabled appearance. The joint can be snapped to the
 * rotation of a reference object, and two object sets are toggled in opposition, so passing false
 * hides one set and shows the other.
 */
using System;
using UnityEngine;


public class DistrictSpecificTurret : MonoBehaviour
{
  [SerializeField]
  private GameObject[] m_NodesToHideWhenDisabled;

  [SerializeField]
  private GameObject[] m_NodesToShowWhenDisabled;

  [SerializeField]
  private GameObject m_TurretJoint;

  [SerializeField]
  private GameObject m_DisabledOrientation;

  public void ApplyDisabledOrientation()
  {
    if (m_TurretJoint != null && m_DisabledOrientation != null)
    {
      m_TurretJoint.transform.rotation = m_DisabledOrientation.transform.rotation;
    }
  }

  public void SetNodesToHideWhenDisabledActive(bool a_Active)
  {
    if (m_NodesToHideWhenDisabled != null)
    {
      Array.ForEach(m_NodesToHideWhenDisabled, a => a.SetActive(a_Active));
    }

    if (m_NodesToShowWhenDisabled != null)
    {
      Array.ForEach(m_NodesToShowWhenDisabled, a => a.SetActive(!a_Active));
    }
  }
}
