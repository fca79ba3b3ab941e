/*
 * Applies inspector on/off flags to a unit thumbnail's clear button, auto-fill button, max-level
 * node and collider once, in Awake; any reference left unassigned is skipped.
 */
using UnityEngine;

public class UnitThumbController : MonoBehaviour
{
    // nodes
    [SerializeField]
    private GameObject m_ClearButton;
    [SerializeField]
    private GameObject m_AutoFillButton;
    [SerializeField]
    private GameObject m_MaxLevel;
    [SerializeField]
    private Collider m_Collider;

    // node options
    [SerializeField]
    private bool m_ClearButtonOn;
    [SerializeField]
    private bool m_AutoFillButtonOn;
    [SerializeField]
    private bool m_MaxLevelOn;
    [SerializeField]
    private bool m_ColliderOn;

    private void Awake()
    {
        if(m_ClearButton != null)
        {
            m_ClearButton.SetActive(m_ClearButtonOn);
        }

        if(m_AutoFillButton != null)
        {
            m_AutoFillButton.SetActive(m_AutoFillButtonOn);
        }

        if(m_MaxLevel != null)
        {
            m_MaxLevel.SetActive(m_MaxLevelOn);
        }

        if(m_Collider != null)
        {
            // The collider is enabled or disabled rather than its object deactivated, so only hit
            // detection changes.
            m_Collider.enabled = m_ColliderOn;
        }
    }
}
