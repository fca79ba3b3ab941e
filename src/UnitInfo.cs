/*
 * Fills a unit card from an AvailableUnit and clears it back to an empty slot. SetUnit shows the
 * widgets, writes the localised name, level, stats, icons and textures, and records the unit's
 * class index; ClearUnit hides those widgets and resets the index to -1. That index selects the
 * class sound in PlayHighlightAnimation, so highlighting needs a prior SetUnit. The stat-change
 * methods overwrite the same labels for fusion and evolution previews, and the node groups and
 * collider follow the set state.
 */
using UnityEngine;

public class UnitInfo : MonoBehaviour
{
    [SerializeField]
    private GameObject m_TouchNode;

    [SerializeField]
    private GameObject m_UnavailableNode;

    [SerializeField]
    private GameObject m_SellNode;

    [SerializeField]
    private GameObject m_FuseEvoNode;

    [SerializeField]
    private GameObject m_UsedInBaseNode;

    // unit
    [SerializeField]
    private UILabel m_UnitName;
    [SerializeField]
    private UILabel m_Level;
    [SerializeField]
    private UILabel m_MaxLevel;

    [SerializeField]
    private Animation m_LevelUpAnimation;

    [SerializeField]
    private UISlider m_UnitPointSlider;

    [SerializeField]
    private GameObject m_LevelBar;

    [SerializeField]
    private UILabel m_Armor;
    [SerializeField]
    private UILabel m_Damage;

    [SerializeField]
    private UISprite m_DefenseBonusIcon;
    [SerializeField]
    private UISprite m_AttackBonusIcon;

    [SerializeField]
    private UISprite m_AbilityIcon;
    [SerializeField]
    private UISprite m_UnavailableAbilityIcon;
    [SerializeField]
    private UITexture m_Icon;
    [SerializeField]
    private UITexture m_UnavailableIcon;
    [SerializeField]
    private UITexture m_BGTexture;

    [SerializeField]
    private GameObject[] m_NodesToShowWhenUnitNotSet;
    [SerializeField]
    private GameObject[] m_NodesToShowWhenUnitSet;

    // Unit sounds
    [SerializeField]
    private string[] m_UnitSounds;

    [SerializeField]
    private GameObject m_Collider;

    // Highlight Animation
    [SerializeField]
    private Animation m_HighlightAnimation;

    [SerializeField]
    private UITweenTargetColor[] m_HighlightTweenColors;

    // temp tweening props
    [SerializeField]
    private UnitStatChangeInfo m_UnitStatChangeInfo;

    [SerializeField]
    private UnitSellInfo m_UnitSellInfo;

    public UnitSellInfo UnitSellInfo { get { return m_UnitSellInfo; } }

    /// <summary>
    /// Only when this is set do SetUnit and ClearUnit toggle m_Collider; otherwise the button keeps
    /// whatever active state it has.
    /// </summary>
    private bool m_HideButtonWhenNoUnitSet;
    private bool m_HasUnitSet;
    public bool HasUnitSet { get { return m_HasUnitSet; } }

    private UITweenTargetColor m_LevelBarTweenColor;
    private UnitAvailabilityState m_AvailabilityState;

    public float LevelBarWidth
    {
        // Reports the level bar's X scale, not a measured width.
        get
        {
            return m_LevelBar.transform.localScale.x;
        }
    }

    /// <summary>
    /// -1 means no unit; set from the unit's class in SetUnit and reset in ClearUnit.
    /// </summary>
    private int m_ClassIndex = -1;

    public void Awake()
    {
        // The level bar may be absent, which is why PlayLevelBarTweenColor checks the cached tween
        // for null.
        if(m_LevelBar != null)
        {
            m_LevelBarTweenColor = m_LevelBar.GetComponent<UITweenTargetColor>();
        }
        m_AvailabilityState = GetComponent<UnitAvailabilityState>();
    }

    public void SetUnitInfoNodes(bool a_Touch, bool a_Unavailable, bool a_Sell, bool a_FuseEvo, bool a_UsedInBase)
    {
        // Unlike most setters here, these nodes are not null-checked, so all five must be
        // assigned.
        m_TouchNode.SetActive(a_Touch);
        m_UnavailableNode.SetActive(a_Unavailable);
        m_SellNode.SetActive(a_Sell);
        m_FuseEvoNode.SetActive(a_FuseEvo);
        m_UsedInBaseNode.SetActive(a_UsedInBase);
    }

    public void PlayHighlightAnimation()
    {
        // play sound
        if(!string.IsNullOrEmpty(m_UnitSounds[m_ClassIndex]))
        {
            AudioController.Play(m_UnitSounds[m_ClassIndex]);
        }

        // play animation
        if(m_HighlightAnimation != null)
        {
            m_HighlightAnimation.Play();
        }

        // tween color
        foreach (UITweenTargetColor tweener in m_HighlightTweenColors)
        {
            // Each tweener plays forward, and the callback passed with it plays it back in
            // reverse, giving a single pulse.
            tweener.Play(true, () =>
            {
                tweener.Play(false);
            });
        }
    }

    public void PlayIconTweenColor(bool a_On)
    {
        // Unlike the highlight, this holds the colour on or off without reversing.
        foreach(UITweenTargetColor tweener in m_HighlightTweenColors)
        {
            tweener.Play(a_On);
        }
    }

    public void PlayLevelBarTweenColor(bool a_On)
    {
        if(m_LevelBarTweenColor != null)
        {
            m_LevelBarTweenColor.Play(a_On);
        }
    }

    public void PlayLevelUpAnimation()
    {
        if(m_LevelUpAnimation != null)
        {
            m_LevelUpAnimation.Play();
        }
    }

    public bool HideButtonWhenNoUnitSet { set { m_HideButtonWhenNoUnitSet = value; } }

    public GameObject GetButton()
    {
        return m_Collider;
    }

    public void SetUnit(AvailableUnit a_Unit)
    {
        // have to show widgets when they were disabled in ClearUnit
        UICommon.SetWidgetVisible(m_UnitName, true);
        UICommon.SetWidgetVisible(m_Level, true);
        UICommon.SetWidgetVisible(m_Armor, true);
        UICommon.SetWidgetVisible(m_Damage, true);
        UICommon.SetWidgetVisible(m_DefenseBonusIcon, true);
        UICommon.SetWidgetVisible(m_AttackBonusIcon, true);
        UICommon.SetWidgetVisible(m_AbilityIcon, true);
        UICommon.SetWidgetVisible(m_Icon, true);
        UICommon.SetWidgetVisible(m_BGTexture, true);

        GameData.UnitDefinition unitDef = a_Unit.m_UnitDefinition;

        m_ClassIndex = unitDef.m_Class.m_ClassIndex;

        // Update texts
        if(m_UnitName != null)
        {
            m_UnitName.localize.key = unitDef.m_LocalisedLabel;
        }

        // update level
        if(m_UnitPointSlider != null)
        {
            m_UnitPointSlider.sliderValue = a_Unit.NormalizedUnitPoints;
        }
        if(m_Level != null)
        {
            m_Level.localize.ReplacekeyWithString("Replace_UnitLevel", a_Unit.Level.ToString());
        }
        if(m_MaxLevel != null)
        {
            UICommon.SetWidgetVisible(m_MaxLevel, true); // not setting this will crash when the unit is placed in an empty slot
            UICommon.SetWidgetVisible(m_Level, true); // not setting this will crash when the unit is placed in an empty slot
            m_MaxLevel.localize.ReplacekeyWithString("Replace_MaxLevel", a_Unit.MaxLevel().ToString());
        }
        if(m_Armor != null)
        {
            m_Armor.localize.ReplacekeyWithString("Replace_DefenseValue", a_Unit.UIDefenseValue.ToString());
        }
        if(m_Damage != null)
        {
            m_Damage.localize.ReplacekeyWithString("Replace_AttackValue", a_Unit.UIAttackValue.ToString());
        }

        if(m_AttackBonusIcon != null)
        {
            m_AttackBonusIcon.spriteName = a_Unit.UIAttackBonus;
            m_AttackBonusIcon.MakePixelPerfect();
        }
        if(m_DefenseBonusIcon != null)
        {
            m_DefenseBonusIcon.spriteName = a_Unit.UIDefenseBonus;
            m_DefenseBonusIcon.MakePixelPerfect();
        }

        if(m_AbilityIcon != null)
        {
            m_AbilityIcon.spriteName = unitDef.m_Class.GetRarityIcon(a_Unit.Rarity);
            m_AbilityIcon.MakePixelPerfect();
        }

        if(m_UnavailableAbilityIcon != null)
        {
            m_UnavailableAbilityIcon.spriteName = unitDef.m_Class.GetRarityIcon(a_Unit.Rarity);
            m_UnavailableAbilityIcon.MakePixelPerfect();
        }

        // load and set portrait and unavailable portrait, the unavailable might not actually be shown
        UICommon.LoadAndSetTexture(m_Icon, unitDef.m_Icon);
        UICommon.LoadAndSetTexture(m_UnavailableIcon, unitDef.m_Icon);

        UICommon.LoadAndSetTexture(m_BGTexture, unitDef.m_Class.GetRarityBG(a_Unit.Rarity), false);

        if(m_Collider != null && m_HideButtonWhenNoUnitSet)
        {
            m_Collider.SetActive(true);
        }

        // Hides the empty-slot nodes before showing the filled-slot nodes, the reverse of
        // ClearUnit's order.
        ShowElements(m_NodesToShowWhenUnitNotSet, false);
        ShowElements(m_NodesToShowWhenUnitSet, true);

        // by default all the units are available
        if(m_AvailabilityState != null)
        {
            m_AvailabilityState.SetState(UnitAvailabilityState.EState.AVAILABLE);
        }

        m_HasUnitSet = true;
    }

    public void ClearUnit()
    {
        // have to hide or it'll show the info of previous selected unit
        UICommon.SetWidgetVisible(m_UnitName, false);
        UICommon.SetWidgetVisible(m_AttackBonusIcon, false);
        UICommon.SetWidgetVisible(m_DefenseBonusIcon, false);
        UICommon.SetWidgetVisible(m_Level, false);
        UICommon.SetWidgetVisible(m_MaxLevel, false);
        UICommon.SetWidgetVisible(m_Armor, false);
        UICommon.SetWidgetVisible(m_Damage, false);
        UICommon.SetWidgetVisible(m_AbilityIcon, false);
        UICommon.SetWidgetVisible(m_Icon, false);
        UICommon.SetWidgetVisible(m_BGTexture, false);

        m_ClassIndex = -1;

        if(m_Collider != null && m_HideButtonWhenNoUnitSet)
        {
            m_Collider.SetActive(false);
        }

        // Hides the difference widgets that SetFusionTargetStats may have left visible.
        if(m_UnitStatChangeInfo != null)
        {
            m_UnitStatChangeInfo.SetWidgetsVisible(false);
        }

        ShowElements(m_NodesToShowWhenUnitSet, false);
        ShowElements(m_NodesToShowWhenUnitNotSet, true);

        if(m_AvailabilityState != null)
        {
            m_AvailabilityState.SetState(UnitAvailabilityState.EState.AVAILABLE);
        }

        m_HasUnitSet = false;
    }

    public void ShowIcons(bool a_Show)
    {
        UICommon.SetWidgetVisible(m_AbilityIcon, a_Show);
        UICommon.SetWidgetVisible(m_Icon, a_Show);
    }

    public void SetUnitPointSliderVisible(bool a_Visible)
    {
        // Not null-checked, unlike the slider update in SetUnit.
        m_UnitPointSlider.gameObject.SetActive(a_Visible);
    }

    #region Stat Changes

    public void SetFusionTargetStats(AvailableUnit a_BaseFuseUnit, AvailableUnit a_TargetUnit)
    {
        // Calculate Changes
        int atkDiff = a_TargetUnit.UIAttackValue - a_BaseFuseUnit.UIAttackValue;
        int defDiff = a_TargetUnit.UIDefenseValue - a_BaseFuseUnit.UIDefenseValue;

        // Tween Changes
        m_UnitStatChangeInfo.SetWidgetsVisible(true);
        m_UnitStatChangeInfo.UpdateValues(atkDiff, defDiff, a_TargetUnit.NormalizedUnitPoints);

        // Update Labels Colors
        UICommon.UpdateColor(m_Armor, ElementStyle.DefenseToneDownColor, (defDiff != 0));
        UICommon.UpdateColor(m_Damage, ElementStyle.AttackToneDownColor, (atkDiff != 0));
        UICommon.UpdateColor(m_Level, ElementStyle.StatsFeedForwardColor, (a_TargetUnit.Level > a_BaseFuseUnit.Level));

        // Update Labels
        m_Level.localize.ReplacekeyWithString("Replace_UnitLevel", a_TargetUnit.Level.ToString());
        // The level label shows the target's level, while the max level stays the base unit's.
        m_MaxLevel.localize.ReplacekeyWithString("Replace_MaxLevel", a_BaseFuseUnit.MaxLevel().ToString());
    }

    public void UpdateFusionBaseStats(AvailableUnit a_BaseFuseUnit, float a_NormalizedUnitPoints)
    {
        m_Armor.localize.ReplacekeyWithString("Replace_DefenseValue", a_BaseFuseUnit.UIDefenseValue.ToString());
        m_Damage.localize.ReplacekeyWithString("Replace_AttackValue", a_BaseFuseUnit.UIAttackValue.ToString());
        m_Level.localize.ReplacekeyWithString("Replace_UnitLevel", a_BaseFuseUnit.Level.ToString());

        // The slider takes the passed value rather than a_BaseFuseUnit.NormalizedUnitPoints, so
        // the caller chooses the displayed progress.
        m_UnitPointSlider.sliderValue = a_NormalizedUnitPoints;
    }

    public void SetEvolutionTargetStats(AvailableUnit a_BaseFuseUnit, AvailableUnit a_TargetUnit, bool a_FirstShow)
    {
        // No change in Stats
        m_UnitStatChangeInfo.SetWidgetsVisible(false);

        // Update Labels Colors
        UICommon.UpdateColor(m_Armor, ElementStyle.StatsFeedForwardColor, !a_FirstShow);
        UICommon.UpdateColor(m_Damage, ElementStyle.StatsFeedForwardColor, !a_FirstShow);
        UICommon.UpdateColor(m_MaxLevel, ElementStyle.StatsFeedForwardColor, true);

        // Update Labels
        int armorValue = a_FirstShow ? a_TargetUnit.UIDefenseBaseValue : a_TargetUnit.UIDefenseValue;
        int damageValue = a_FirstShow ? a_TargetUnit.UIAttackBaseValue : a_TargetUnit.UIAttackValue;
        m_Armor.localize.ReplacekeyWithString("Replace_DefenseValue", armorValue.ToString("00"));
        m_Damage.localize.ReplacekeyWithString("Replace_AttackValue", damageValue.ToString("00"));
        m_Level.localize.ReplacekeyWithString("Replace_UnitLevel", a_TargetUnit.Level.ToString());
        m_MaxLevel.localize.ReplacekeyWithString("Replace_MaxLevel", a_TargetUnit.MaxLevel().ToString());
    }

    #endregion

    private void ShowElements(GameObject[] a_Elements, bool a_Show)
    {
        if(a_Elements != null)
        {
            foreach (GameObject element in a_Elements)
            {
                // Unity's bool conversion skips entries that are null or destroyed, so gaps in the
                // inspector arrays are tolerated.
                if(element)
                {
                    element.SetActive(a_Show);
                }
            }
        }
    }
}
