/*
 * Exposes a slot ID, set in the Inspector, as a read-only property.
 */
using UnityEngine;

public class SquadStandoffSlot : MonoBehaviour
{
    [SerializeField]
    private int m_StandoffSlotID;

    public int StandoffSlotID
    {
        get { return m_StandoffSlotID; }
    }
}
