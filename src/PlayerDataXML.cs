/*
 * Save form of PlayerData for XmlSerializer, with the root element PlayerData. The constructor
 * flattens a live PlayerData into these fields, and PlayerData's loading constructor reads them
 * back. The user ID and linked flag are not stored here; the caller supplies them on load. The XML
 * element names define the stored format, so a field can be renamed, but its element name must
 * stay the same for existing data to load.
 */
using System.Xml.Serialization;

[XmlRoot("PlayerData")]
public sealed class PlayerDataXML
{
    [XmlElement("Name")]
    public string m_Name;
    [XmlElement("DisabledNotifications")]
    public Player.ENotificationTypes m_DisabledNotifications;

    [XmlElement("Rank")]
    public int m_Rank;
    [XmlElement("Experience")]
    public int m_Experience;
    [XmlElement("Credits")]
    public int m_Credits;
    [XmlElement("Coins")]
    public int m_Coins;
    [XmlElement("Trophies")]
    public int m_Trophies;

    [XmlArray("AvailableUnits")]
    public AvailableUnitDefinition[] m_AvailableUnits;

    [XmlArray("Districts")]
    public DistrictData[] m_Districts;

    [XmlArray("DestructiblePresetIDs")]
    public int[] m_DestructiblePresetIDs;

    [XmlElement("NumPVPAttacksWon")]
    public int m_NumPVPAttacksWon;
    [XmlElement("NumPVPAttacksLost")]
    public int m_NumPVPAttacksLost;
    [XmlElement("NumDefendedWon")]
    public int m_NumDefendedWon;
    [XmlElement("NumDefendedLost")]
    public int m_NumDefendedLost;
        
    [XmlElement("RecentWins")]
    public int m_RecentWins;
    [XmlElement("RecentLosses")]
    public int m_RecentLosses;
    [XmlElement("RecentCredits")]
    public int m_RecentCredits;
    [XmlElement("RecentTrophies")]
    public int m_RecentTrophies;

    /// <summary>
    /// Holds PlayerData.m_LastUnlockedMissionID under this element name.
    /// </summary>
    [XmlElement("CampaignProgress")]
    public int m_CampaignProgress;
    [XmlElement("MissionMedals")]
    public long m_MissionMedals;

    /// <summary>
    /// These element names differ from the field names; changing them changes which stored XML
    /// values load into these fields.
    /// </summary>
    [XmlElement("LastUnlockedBossEventID")]
    public int m_LastCompletedEventID;
    [XmlElement("LastUnlockedBossStageID")]
    public int m_LastCompletedEventBossStageID;

    [XmlElement("LastBossAttackStartTime")]
    public long m_LastEventFinishTime;
    [XmlElement("LastBossAttackUserUnitIDs")]
    public string m_LastBossAttackUserUnitIDs;
    [XmlElement("AssistingUserID")]
    public string m_AssistingUserID;

    [XmlElement("CompletedTutorialStages")]
    public Player.ETutorialStages m_TutorialMask;

    [XmlElement("CompletedGuides")]
    public Player.EGuides m_GuidesMask;

    /// <summary>
    /// XmlSerializer needs this parameterless constructor to create the object when reading.
    /// </summary>
    public PlayerDataXML() { }

    public PlayerDataXML(PlayerData a_PlayerData)
    {
        m_Name = a_PlayerData.m_Name;
        m_DisabledNotifications = a_PlayerData.m_DisabledNotifications;
        m_Credits = a_PlayerData.m_Credits;
        m_Rank = a_PlayerData.m_Rank;
        m_Experience = a_PlayerData.m_Experience;
        m_Coins = a_PlayerData.m_Coins;
        m_Trophies = a_PlayerData.m_Trophies;
        m_NumPVPAttacksWon = a_PlayerData.m_NumPVPAttacksWon;
        m_NumPVPAttacksLost = a_PlayerData.m_NumPVPAttacksLost;
        m_NumDefendedWon = a_PlayerData.m_NumDefendedWon;
        m_NumDefendedLost = a_PlayerData.m_NumDefendedLost;
        m_RecentWins = a_PlayerData.m_RecentWins;
        m_RecentLosses = a_PlayerData.m_RecentLosses;
        m_RecentCredits = a_PlayerData.m_RecentCredits;
        m_RecentTrophies = a_PlayerData.m_RecentTrophies;
        m_CampaignProgress = a_PlayerData.m_LastUnlockedMissionID;
        m_MissionMedals = a_PlayerData.m_MissionMedals;

        m_LastCompletedEventID = a_PlayerData.m_LastCompletedEventID;
        m_LastCompletedEventBossStageID = a_PlayerData.m_LastCompletedEventBossStageID;
        m_LastEventFinishTime = a_PlayerData.m_LastEventFinishTime;
        m_TutorialMask = a_PlayerData.m_TutorialMask;
        m_GuidesMask = a_PlayerData.m_GuidesMask;

        // Same length as the live slot array, with slot i mapped to entry i. Empty slots stay
        // null, so positions survive a save and load.
        m_AvailableUnits = new AvailableUnitDefinition[a_PlayerData.m_AvailableUnits.Length];
        for (int slotIndex = 0; slotIndex < m_AvailableUnits.Length; slotIndex++)
        {
            if (a_PlayerData.m_AvailableUnits[slotIndex] != null)
            {
                m_AvailableUnits[slotIndex] = new AvailableUnitDefinition(a_PlayerData.m_AvailableUnits[slotIndex]);
            }
        }

        // ToArray throws on a null source, so both the district list and the preset list must be
        // non-null here.
        m_Districts = a_PlayerData.m_Districts.ToArray();
        m_DestructiblePresetIDs = a_PlayerData.m_DestructiblePresetIDs.ToArray();
    }
    
}
