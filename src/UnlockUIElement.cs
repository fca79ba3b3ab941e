/*
 * Fills an unlock entry with a localised label, an icon texture and an optional level icon.
 */
using UnityEngine;

public class UnlockUIElement : MonoBehaviour
{
    [SerializeField]
    private UILabel m_Label;
    [SerializeField]
    private UITexture m_Icon;
    [SerializeField]
    private UISprite m_LevelIcon;

    public void SetCapacityIncreaseElement(GameData.UnlockInfoElement a_UnlockInfo)
    {
        m_Label.localize.key = a_UnlockInfo.m_UnlockLabel;
        UICommon.LoadAndSetTexture(m_Icon, a_UnlockInfo.m_UnlockIcon);

        // Any negative level hides the level icon, not only -1; zero and above pick a sprite from
        // GameData for that level and resize it to its native pixel size.
        if(a_UnlockInfo.m_UnlockLevel < 0)
        {
            // Hide this if -1
            UICommon.SetWidgetVisible(m_LevelIcon, false);
        }
        else
        {
            UICommon.SetWidgetVisible(m_LevelIcon, true);
            m_LevelIcon.spriteName = GameData.GetStructureLevelIcon(a_UnlockInfo.m_UnlockLevel);
            m_LevelIcon.MakePixelPerfect();
        }
    }
}
