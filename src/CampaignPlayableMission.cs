/*
 * Wraps a campaign mission definition as a playable mission and fills in its units when it is
 * constructed. It picks one of the route's mission layouts at random and deserializes that
 * layout's XML text resource into units bound to slots. Load opens the scene mapped to the
 * definition's route ID in the campaign phase. Callers then use GetAvailableUnitOnSlot to look up
 * the unit placed on a given slot.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class CampaignPlayableMission : PlayableMission
{
    /// <summary>
    /// Deserialization target for a mission layout resource; m_Units is filled from a Units array
    /// element.
    /// </summary>
    [XmlType("MissionDescription")]
    public sealed class CampaignMissionDescriptionXML
    {
        [XmlArray("Units")]
        public CampaignUnitXML[] m_Units;
    }

    /// <summary>
    /// One placed unit: the ID used to find its definition, the slot it occupies and the level it
    /// is created at.
    /// </summary>
    [XmlType(TypeName = "Unit")]
    public sealed class CampaignUnitXML
    {
        [XmlElement("UnitID")]
        public int m_UnitID;

        [XmlElement("SlotID")]
        public int m_SlotID;

        [XmlElement("Level")]
        public int m_Level;
    }

    private readonly GameData.MissionDefinition m_Definition;

    private readonly AvailableUnit[] m_Units;

    public override int MissionID
    {
        get
        {
            return m_Definition.MissionID;
        }
    }

    public override int RouteMissionIndexes
    {
        get
        {
            return m_Definition.RouteMissionIndexes;
        }
    }

    public override GameData.MissionDefinition Definition
    {
        get
        {
            return m_Definition;
        }
    }

    public CampaignPlayableMission(GameData.MissionDefinition a_Definition, AvailableUnit[] a_SquadUnits, GameData.SpecialEvent a_SpecialEvent)
        : base(a_Definition.MissionType, a_SquadUnits, a_SpecialEvent)
    {
        m_Definition = a_Definition;
        // Units are read once, during construction, so each instance keeps the single random
        // layout chosen here.
        m_Units = GetUnitsFromDefinition(a_Definition);
    }

    public override void Load()
    {
        LoadLevelUtil.LoadLevel(MainSceneName(), string.Empty, LoadLevelUtil.EGamePhase.Campaign, LoadingScreen.ETipsType.Campaign);
    }

    public bool GetAvailableUnitOnSlot(int a_SlotID, out AvailableUnit a_AvailableUnit)
    {
        // Returns the first unit whose m_SlotID matches. Null entries are skipped. If the parse
        // failed, m_Units is null and every lookup returns false.
        a_AvailableUnit = m_Units != null ? Array.Find<AvailableUnit>(m_Units, (AvailableUnit a) => a != null && a.m_SlotID == a_SlotID) : null;

        return a_AvailableUnit != null;
    }

    private string MainSceneName()
    {
        string outSceneName;
        // The bool result is ignored, so the scene name is whatever this call leaves in the out
        // parameter.
        GameData.GetSceneNameForRouteID(m_Definition.RouteID, out outSceneName);
        return outSceneName;
    }

    private static AvailableUnit[] GetUnitsFromDefinition(GameData.MissionDefinition a_Definition)
    {
        AvailableUnit[] retVal = null;
        // The int overload of Random.Range excludes the upper bound, so this picks from 1 to
        // RouteMissionIndexes inclusive; with 3 indexes the result is 1, 2 or 3.
        int randomRouteMissionIndex = UnityEngine.Random.Range(1, a_Definition.RouteMissionIndexes + 1);
        // Example: route 4 with index 2 loads the resource path Missions/Route4Mission2.
        string resourcePath = string.Format("Missions/Route{0}Mission{1}", a_Definition.RouteID, randomRouteMissionIndex);
        TextAsset resourceText = Resources.Load(resourcePath, typeof(TextAsset)) as TextAsset;

        try
        {
            XmlSerializer missionSerializer = new XmlSerializer(typeof(CampaignMissionDescriptionXML));
            // A missing resource leaves resourceText null, so reading .text throws inside the try
            // and ends in the catch below.
            CampaignMissionDescriptionXML missionDescription = (CampaignMissionDescriptionXML)missionSerializer.Deserialize(new StringReader(resourceText.text));

            int unitCount = missionDescription.m_Units.Length;
            retVal = new AvailableUnit[unitCount];

            for (int i = 0; i < unitCount; ++i)
            {
                CampaignUnitXML descriptionUnit = missionDescription.m_Units[i];
                GameData.UnitDefinition unitDefinition;

                // A unit ID with no definition leaves a null entry, so the array keeps the length
                // and order of the XML list.
                if (GameData.FindUnitDefinitionForUnitID(descriptionUnit.m_UnitID, out unitDefinition))
                {
                    AvailableUnit availableUnit = AvailableUnit.CreateWithLevel(unitDefinition, descriptionUnit.m_Level, descriptionUnit.m_SlotID);
                    retVal[i] = availableUnit;
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(string.Format("Invalid campaign mission description: {0}", ex.Message));
            // Any parse or lookup failure is logged and becomes a null unit array instead of an
            // exception escaping the constructor.
            return null;
        }
        return retVal;
    }
}
