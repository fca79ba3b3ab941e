/*
 * Menu screen with campaign, battle and boss-event entry buttons that keeps the event labels and
 * nodes current while it is shown. OnShown starts a coroutine that applies the boss-event and
 * special-event state once. It then polls every second, rebuilding either state only when the
 * active event object changes and otherwise refreshing just the special-event countdown. The
 * campaign and battle buttons open the same mission screen, each switching it to a different mode
 * before navigating. TutorialDisableButtons lets tutorial code lock any of the four buttons.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;
using System;
using System.Collections.Generic;

public class SelectAttackModeScreen : ScreenBase
{
    private enum ESpecialEventMode
    {
        All,
        Campaign,
        PVP,
        Boss,
    };

    [SerializeField]
    private GameObject m_CampaignButton = null;
    [SerializeField]
    private GameObject m_BattleButton = null;
    [SerializeField]
    private GameObject m_EventButton = null;
    [SerializeField]
    private UILabel m_EventLabel = null;
    [SerializeField]
    private UILabel m_SubHeaderLabel = null;
    [SerializeField]
    private UILabel m_SpecialEventDeadlineLabel = null;

    [SerializeField]
    private GameObject[] m_NodesToShowForSpecialEvent = null;
    [SerializeField]
    private GameObject[] m_NodesToShowForSpecialEventCampaign = null;
    [SerializeField]
    private GameObject[] m_NodesToShowForSpecialEventPVP = null;
    [SerializeField]
    private GameObject[] m_NodesToShowForSpecialEventBoss = null;

    /// <summary>
    /// Localisation keys; the Replace_ entries name the placeholders in label text that are
    /// replaced with formatted times.
    /// </summary>
    [SerializeField]
    private string m_EventActiveLabel = "Label_EventDescription";
    [SerializeField]
    private string m_EventDeadlineReplaceLabel = "Replace_EventDeadline";
    [SerializeField]
    private string m_NextEventTimeLabel = "Label_NextEventTime";
    [SerializeField]
    private string m_EventAvailableTimeLabel = "Replace_NextEventTime";
    [SerializeField]
    private string m_EventNotActiveLabel = "Label_EventNotAvailable";
    [SerializeField]
    private string m_StandardSubHeader = "Label_AttackModeSelect";

    /// <summary>
    /// Cached in Awake so the deadline label can be shown or hidden each tick without a repeated
    /// lookup.
    /// </summary>
    private GameObject m_SpecialEventDeadlineGameObject;

    protected override void Awake()
    {
        base.Awake();

        // The handlers ignore the clicked object and only route to the matching open method.
        UIEventListener.Get(m_CampaignButton).onClick += (button) =>
        {
            OpenCampaignScreen();
        };

        UIEventListener.Get(m_BattleButton).onClick += (button) =>
        {
            OpenBattleScreen();
        };

        UIEventListener.Get(m_EventButton).onClick += (button) =>
        {
            OpenEventScreen();
        };

        m_SpecialEventDeadlineGameObject = m_SpecialEventDeadlineLabel.gameObject;
    }

    protected override void OnShown()
    {
        // Started on every show; the loop never exits by itself, so it runs until Unity stops the
        // coroutine, for example when this object is deactivated.
        StartCoroutine(UpdateEventsState());
    }

    public override void BackPressed()
    {
        OwnerMenu.GoToPreviousScreen();
    }

    private void OpenCampaignScreen()
    {
        MissionScreen campaignScreen = MenuBase.GetInstance().GetScreen<MissionScreen>();
        // The mode is set before navigating, so the shared mission screen opens with campaign
        // content.
        campaignScreen.SetScreenMode(MissionScreen.EScreenMode.Campaign);
        MenuBase.GetInstance().GoToScreen(campaignScreen);
    }

    private void OpenBattleScreen()
    {
        MissionScreen battleScreen = MenuBase.GetInstance().GetScreen<MissionScreen>();
        battleScreen.SetScreenMode(MissionScreen.EScreenMode.PVP);
        MenuBase.GetInstance().GoToScreen(battleScreen);
    }
    
    private void OpenEventScreen()
    {
        // Checked again at click time because the event may have ended since the last one-second
        // poll; in that case the button is disabled instead of navigating.
        GameData.BossEvent currentBossEvent = GameData.GetActiveBossEvent(Player.Get().NowUTC);
        if (currentBossEvent != null)
        {
            MenuBase.GetInstance().GoToScreen<EventBriefingScreen>();
        }
        else
        {
            UICommon.SetButtonEnabled(m_EventButton, false);
        }
    }

    private IEnumerator UpdateEventsState()
    {
        // The first pass uses NowUTC directly, so the labels are filled as soon as the screen
        // shows, before the first one-second wait.
        DateTime utcNow = Player.Get().NowUTC;
        GameData.BossEvent previousBossEvent = GameData.GetActiveBossEvent(utcNow);
        GameData.SpecialEvent previousSpecialEvent = GetCurrentMissionSpecialEvent();

        UpdateBossEventState(previousBossEvent, utcNow);
        UpdateSpecialEvent(previousSpecialEvent, utcNow);

        while (true)
        {
            GameData.BossEvent          currentBossEvent        = null;
            GameData.SpecialEvent       currentSpecialEvent     = null;

            // When no valid time is available, both events count as absent for this tick, which
            // hides their UI until a valid time returns.
            if (Player.TryGetValidNowUTC(out utcNow))
            {
                currentBossEvent = GameData.GetActiveBossEvent(utcNow);
                currentSpecialEvent = GetCurrentMissionSpecialEvent();
            }

            // Reference comparison: a different event object, or a change to or from null,
            // rebuilds the label, while the same object leaves the boss label untouched.
            if (previousBossEvent != currentBossEvent)
            {
                UpdateBossEventState(currentBossEvent, utcNow);
                previousBossEvent = currentBossEvent;
            }

            if (previousSpecialEvent != currentSpecialEvent)
            {
                UpdateSpecialEvent(currentSpecialEvent, utcNow);
                previousSpecialEvent = currentSpecialEvent;
            }
            else
            {
                // Same event as last tick, so only the remaining-time label needs updating; with
                // no event, this keeps the deadline hidden.
                UpdateSpecialEventTimer(currentSpecialEvent, utcNow);
            }

            // One-second polling sets both the countdown's resolution and how soon an event's
            // start or end is noticed.
            yield return new WaitForSeconds(1f);
        }
    }

    private void UpdateBossEventState(GameData.BossEvent a_BossEvent, DateTime a_UTCNow)
    {
        // The event button is enabled exactly when a boss event is active at a_UTCNow.
        bool enabled = (a_BossEvent != null);
        UICommon.SetButtonEnabled(m_EventButton, enabled);
        if (enabled)
        {
            m_EventLabel.localize.key = m_EventActiveLabel;

            // Event times are stored in UTC and converted to local time for display; the "g"
            // format uses the current culture's short date plus short time pattern.
            DateTime bossEventDeadline = a_BossEvent.m_EndUTC.ToLocalTime();
            m_EventLabel.localize.ReplacekeyWithString(m_EventDeadlineReplaceLabel,
                bossEventDeadline.ToString("g", CultureInfo.CurrentCulture.DateTimeFormat));
        }
        else
        {
            // With no active event, the label announces the next scheduled start instead, or shows
            // a not-available message when nothing is scheduled.
            GameData.BossEvent nextBossEvent = GameData.GetNextBossEvent(a_UTCNow);
            if(nextBossEvent != null)
            {
                DateTime nextBossEventAvailableTime = nextBossEvent.m_StartUTC.ToLocalTime();
                m_EventLabel.localize.key = m_NextEventTimeLabel;
                m_EventLabel.localize.ReplacekeyWithString(m_EventAvailableTimeLabel,
                    nextBossEventAvailableTime.ToString("g", CultureInfo.CurrentCulture.DateTimeFormat));
            }
            else
            {
                m_EventLabel.localize.key = m_EventNotActiveLabel;
            }
        }
    }

    private void UpdateSpecialEvent(GameData.SpecialEvent a_SpecialEvent, DateTime a_UTCNow)
    {
        bool hasEvent = (a_SpecialEvent != null);

        if (m_SubHeaderLabel != null)
        {
            if (hasEvent)
            {
                // A special event supplies its own sub-header key, which replaces the standard one
                // while the event lasts.
                m_SubHeaderLabel.localize.key = a_SpecialEvent.m_EventLabel;
            }
            else
            {
                m_SubHeaderLabel.localize.key = m_StandardSubHeader;
            }
        }

        // The generic nodes show for any mission-affecting special event, and the three groups
        // below show only when the event affects that mode; an event with only a PVP effect shows
        // the generic and PVP nodes but hides the campaign and boss ones.
        foreach (GameObject gameObject in m_NodesToShowForSpecialEvent)
        {
            gameObject.SetActive(hasEvent);
        }

        bool hasLimitedEvent = hasEvent && a_SpecialEvent.HasCampaignEffect();
        foreach (GameObject gameObject in m_NodesToShowForSpecialEventCampaign)
        {
            gameObject.SetActive(hasLimitedEvent);
        }

        hasLimitedEvent = hasEvent && a_SpecialEvent.HasPVPEffect();
        foreach (GameObject gameObject in m_NodesToShowForSpecialEventPVP)
        {
            gameObject.SetActive(hasLimitedEvent);
        }

        hasLimitedEvent = hasEvent && a_SpecialEvent.HasBossEventEffect();
        foreach (GameObject gameObject in m_NodesToShowForSpecialEventBoss)
        {
            gameObject.SetActive(hasLimitedEvent);
        }

        // Called here too, so the countdown is correct on the same tick the event appears or
        // disappears.
        UpdateSpecialEventTimer(a_SpecialEvent, a_UTCNow);
    }

    private void UpdateSpecialEventTimer(GameData.SpecialEvent a_SpecialEvent, DateTime a_UTCNow)
    {
        if (a_SpecialEvent != null)
        {
            m_SpecialEventDeadlineGameObject.SetActive(true);

            // Remaining time until the event ends; for example, an end 2 hours 15 minutes after
            // now gives a span of 2:15:00.
            TimeSpan eventTime = a_SpecialEvent.m_EndUTC - a_UTCNow;
            UICommon.SetTimespanLabel(m_SpecialEventDeadlineLabel, eventTime);
        }
        else
        {
            m_SpecialEventDeadlineGameObject.SetActive(false);
        }
    }

    private GameData.SpecialEvent GetCurrentMissionSpecialEvent()
    {
        // An event with no effect on any mission mode counts as absent, so the sub-header and
        // nodes stay in their default state.
        GameData.SpecialEvent specialEvent = Player.GetCurrentSpecialEvent();

        if (specialEvent != null
            && !specialEvent.HasAnyMissionEffect())
        {
            specialEvent = null;
        }

        return specialEvent;
    }

    /// <summary>
    /// Each true flag disables its button and each false one enables it, so a call with all flags
    /// false enables all four; the per-second poll can still change the event button when the boss
    /// event changes.
    /// </summary>
    public void TutorialDisableButtons(bool a_Back, bool a_Campaign, bool a_Battle, bool a_Event)
    {
        UICommon.SetButtonEnabled(BackButton, !a_Back);
        UICommon.SetButtonEnabled(m_CampaignButton, !a_Campaign);
        UICommon.SetButtonEnabled(m_BattleButton, !a_Battle);
        UICommon.SetButtonEnabled(m_EventButton, !a_Event);
    }
}
