/*
 * Each frame, shows or hides a glow on a button according to the first listed guide not yet
 * completed. It glows only while guides are enabled and the button is enabled. The component
 * deactivates its own object, which also stops Update, once no listed guide is left uncompleted or
 * no Player instance exists.
 */
using UnityEngine;

public class TutorialGlowButton : MonoBehaviour
{
    [SerializeField]
    private Player.EGuides[] m_GuidesToGlowFor = null;
    [SerializeField]
    private GameObject m_GlowObject = null;
    [SerializeField]
    private Button3D m_ButtonToGlowFor = null;

    void Awake()
    {
        m_GlowObject.SetActive(false);
    }

    void Update()
    {
        bool shouldHide = true;

        Player player;
        if (Player.TryGetInstance(out player))
        {
            bool areGuidesEnabled = TutorialUtils.AreGuidesEnabled();

            foreach (Player.EGuides guideToGlowFor in m_GuidesToGlowFor)
            {
                // Only the first uncompleted guide is checked because of the break below; for
                // example, with guide A completed and B not, B alone decides.
                if (!player.IsGuideCompleted(guideToGlowFor))
                {
                    shouldHide = false;

                    bool shouldGlow = false;

                    if (areGuidesEnabled
                        && m_ButtonToGlowFor.isEnabled)
                    {
                        if (guideToGlowFor == Player.EGuides.EventBriefing)
                        {
                            //special case of boss events
                            //Only glow if there is an event to actually trigger the briefing
                            GameData.BossEvent activeBossEvent = GameData.GetActiveBossEvent(player.NowUTC);
                            shouldGlow = activeBossEvent != null;
                        }
                        else
                        {
                            shouldGlow = true;
                        }
                    }

                    // SetActive is called only when the state changes, so steady frames leave the
                    // object alone.
                    if (shouldGlow
                        && !m_GlowObject.activeSelf)
                    {
                        m_GlowObject.SetActive(true);
                    }
                    else if (!shouldGlow
                            && m_GlowObject.activeSelf)
                    {
                        m_GlowObject.SetActive(false);
                    }

                    break;
                }
            }
        }

        // An empty guide list also leaves shouldHide true, so the object hides on its first
        // Update.
        if (shouldHide)
        {
            gameObject.SetActive(false);
        }
    }
}
