/*
 * Applies five inspector flags to the referenced UnitInfo's optional nodes once, in Awake.
 */
using UnityEngine;

public class UnitInfoController : MonoBehaviour
{
    [SerializeField]
    private UnitInfo m_UnitInfo;
    // node options
    [SerializeField]
    private bool m_TouchOn;
    [SerializeField]
    private bool m_UnavailableOn;
    [SerializeField]
    private bool m_SellOn;
    [SerializeField]
    private bool m_FuseEvoOn;
    [SerializeField]
    private bool m_UsedInBaseOn;

    private void Awake()
    {
        // SetUnitInfoNodes touches only serialized references, so this works whether or not
        // UnitInfo's own Awake has run.
        m_UnitInfo.SetUnitInfoNodes(m_TouchOn, m_UnavailableOn, m_SellOn, m_FuseEvoOn, m_UsedInBaseOn);
    }
}
