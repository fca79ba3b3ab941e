/*
 * Drives the end-of-mission screen header. Init takes a pooled intro animated hierarchy, places it
 * at an anchor and marks the component ready. After that, OnEnable and OnDisable switch the
 * hierarchy on and off along with this component. InitialiseMissionStatValues picks a title
 * localisation key and fill-in value by mission type, SetText picks two victory line keys by
 * medal, and PlayIntroAnimation plays the intro animation and its optional sound. Init must run
 * before PlayIntroAnimation, since only Init looks up the Animation.
 */
using UnityEngine;

public class MissionEndInfo : MonoBehaviour
{
	[SerializeField] private UILabel m_MissionTitle;
	[SerializeField] private GameObject m_BottomTextPanel;
    [SerializeField] private string m_AnimatedHierarchyObjectId;
    [SerializeField] private GameObject m_ScreenIntroAnimationAnchor;
    [SerializeField] private AudioPlayer m_ScreenIntroAudioPlayer;
    [SerializeField] private UILabel m_VictoryText1;
    [SerializeField] private UILabel m_VictoryText2;
    [SerializeField] private string m_VictoryTextBronze1 = "Label_VictoryTextBronze1";
    [SerializeField] private string m_VictoryTextBronze2 = "Label_VictoryTextBronze2";
    [SerializeField] private string m_VictoryTextSilver1 = "Label_VictoryTextSilver1";
    [SerializeField] private string m_VictoryTextSilver2 = "Label_VictoryTextSilver2";
    [SerializeField] private string m_VictoryTextGold1 = "Label_VictoryTextGold1";
    [SerializeField] private string m_VictoryTextGold2 = "Label_VictoryTextGold2";
    [SerializeField] private string m_CampaignLabel = "Label_CampaignVictory";
    [SerializeField] private string m_CampaignReplaceName = "Replace_MissionMapName";
    [SerializeField] private string m_PVPLabel = "Label_PVPVictory";
    [SerializeField] private string m_PVPReplaceName = "Replace_PlayerName";
    [SerializeField] private string m_BossEventLabel = "Label_BossStageVictory";
    [SerializeField] private string m_BossEventReplaceName = "Replace_BossStage";

    /// <summary>
    /// Both are filled by Init from the shared component pool and stay null until a pool instance
    /// is found.
    /// </summary>
    private AnimatedHierarchy m_ScreenIntroAnimatedHierarchy;
    private Animation m_ScreenIntroAnimation;
    /// <summary>
    /// Set only when Init finds the pool; it gates the enable and disable handlers so they never
    /// touch an unset hierarchy.
    /// </summary>
    private bool m_Initialized;

    public GameObject BottomTextPanel
    {
        get { return m_BottomTextPanel; }
    }

    public void Init()
    {
        ComponentEnablerPool componentEnablerPool;
        // If no pool instance exists, nothing is assigned and the component stays uninitialised.
        if (ComponentEnablerPool.TryGetInstance(out componentEnablerPool))
        {
            m_ScreenIntroAnimatedHierarchy = componentEnablerPool.GetComponentEnabler(m_AnimatedHierarchyObjectId) as AnimatedHierarchy;
            m_ScreenIntroAnimation = m_ScreenIntroAnimatedHierarchy.gameObject.GetComponent<Animation>();

            // Only the anchor's local position is copied, so the intro lines up with the anchor
            // relative to its own parent, while rotation and scale are left as they were.
            Transform animatedTransform = m_ScreenIntroAnimatedHierarchy.gameObject.transform;
            Transform anchorTransform = m_ScreenIntroAnimationAnchor.transform;
            animatedTransform.localPosition = anchorTransform.localPosition;

            m_Initialized = true;
        }
    }

    private void OnEnable()
    {
        // Checking Enabled first avoids enabling a hierarchy that is already enabled when this
        // component is re-enabled.
        if (m_Initialized && !m_ScreenIntroAnimatedHierarchy.Enabled)
        {
            m_ScreenIntroAnimatedHierarchy.Enable();
        }
    }

    private void OnDisable()
    {
        if (m_Initialized && m_ScreenIntroAnimatedHierarchy.Enabled)
        {
            m_ScreenIntroAnimatedHierarchy.Disable();
        }
    }

    public void InitialiseMissionStatValues(PlayableMission a_Mission)
    {
        // Boss event and PVP missions are cast to their concrete types to reach the stage or
        // opponent, and every other type takes the campaign title.
        switch (a_Mission.MissionType)
        {
            case GameData.EMissionType.BOSSEVENT:
                EventPlayableMission eventPlayableMission = (EventPlayableMission)a_Mission;
                // The stage ID's ToString text replaces the boss stage placeholder.
                SetMissionTitle(m_BossEventLabel, m_BossEventReplaceName, eventPlayableMission.BossEventStage.m_StageID.ToString(), false);
                break;
            case GameData.EMissionType.PVP:
                PVPPlayableMission pvpPlayableMission = (PVPPlayableMission)a_Mission;
                SetMissionTitle(m_PVPLabel, m_PVPReplaceName, pvpPlayableMission.OpponentUserName, false);                
                break;
            default:
                // Only the campaign title passes true, so the map name goes through
                // ReplacekeyWithKey rather than ReplacekeyWithString.
                SetMissionTitle(m_CampaignLabel, m_CampaignReplaceName, a_Mission.Definition.LocalisedMapName, true);
                break;
        }
    }

    public void PlayIntroAnimation()
    {
        // Relies on the Animation that Init found on the pooled hierarchy.
        m_ScreenIntroAnimation.Play();

        if (m_ScreenIntroAudioPlayer != null)
        {
            m_ScreenIntroAudioPlayer.Play();
        }
    }

    /// <summary>
    /// Sets the title's localisation key first, then fills the a_ReplaceKey placeholder, with
    /// a_ReplaceKeyWithKey choosing which replace call does it.
    /// </summary>
    private void SetMissionTitle(string a_Label, string a_ReplaceKey, string a_Replacement, bool a_ReplaceKeyWithKey)
    {
        m_MissionTitle.localize.key = a_Label;

        if (a_ReplaceKeyWithKey)
        {
            m_MissionTitle.localize.ReplacekeyWithKey(a_ReplaceKey, a_Replacement);
        }
        else
        {
            m_MissionTitle.localize.ReplacekeyWithString(a_ReplaceKey, a_Replacement);
        }
    }

    public void SetText(EMedalType a_Medal)
    {
        switch (a_Medal)
        {
            case EMedalType.Bronze:
                m_VictoryText1.localize.key = m_VictoryTextBronze1;
                m_VictoryText2.localize.key = m_VictoryTextBronze2;
                break;
            case EMedalType.Silver:
                m_VictoryText1.localize.key = m_VictoryTextSilver1;
                m_VictoryText2.localize.key = m_VictoryTextSilver2;
                break;
            case EMedalType.Gold:
                m_VictoryText1.localize.key = m_VictoryTextGold1;
                m_VictoryText2.localize.key = m_VictoryTextGold2;
                break;
                // A loss leaves both victory labels on whatever keys they already had.
                case EMedalType.Loss:
                break;
        }
    }
}
