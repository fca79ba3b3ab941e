/*
 * Flat record of one owned unit for XML saves. It stores the unit's definition ID, points, slot
 * and bonuses. PlayerData's loading constructor turns it back into an AvailableUnit by looking up
 * that ID.
 */
using System.Xml.Serialization;

public sealed class AvailableUnitDefinition
{
    [XmlElement("UnitDefinition")]
    public int m_UnitID;

    [XmlElement("UnitPoints")]
    public int m_UnitPoints;

    [XmlElement("SlotID")]
    public int m_SlotID;

    [XmlElement("AttackOffset")]
    public int m_AttackOffset;

    [XmlElement("DefenseOffset")]
    public int m_DefenseOffset;

    public AvailableUnitDefinition() { }

    public AvailableUnitDefinition(AvailableUnit a_AvailableUnit)
    {
        m_UnitID = a_AvailableUnit.m_UnitDefinition.m_UnitID;
        m_UnitPoints = a_AvailableUnit.UnitPoints;
        m_SlotID = a_AvailableUnit.m_SlotID;
        // DPSBonus is stored as AttackOffset and HealthBonus as DefenseOffset.
        m_AttackOffset = a_AvailableUnit.DPSBonus;
        m_DefenseOffset = a_AvailableUnit.HealthBonus;
    }
}
