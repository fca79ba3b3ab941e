/*
 * Drives the base and HQ heads-up display by opening and closing groups of animated panels for the
 * current base mode. It keeps at most one contextual tool panel open at a time, for a selected
 * unit slot or structure. It exposes button listeners so outside code can attach handlers. ShowHUD
 * stores the mode and recomputes the news and challenges buttons from it, the player's news flag
 * and tutorial completion. A news click fetches news from the server, retrying while the gift
 * queue is busy, then a coroutine shows reward, gift, warning, ally, invite and challenge popups
 * in turn, waiting for each to close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class BaseEditorHudScreen : ScreenBase
{
    /// <summary>
    /// ShowHUD logs an error for Invalid and opens no panel group.
    /// </summary>
    public enum EBaseMode
    {
        Invalid,
        HQEditor,
        BaseEditor
    }

    /// <summary>
    /// Inspector-wired references for one unit slot's tool panel; the HQ slot reuses this shape,
    /// but ShowUnitSlotContext never touches the HQ slot's remove button.
    /// </summary>
    [Serializable] private class UnitSlotContext
    {
        public AnimatedContextPanel m_RootNode;
        public GameObject m_SetUnitButton;
        public GameObject m_RemoveUnitButton;
        public GameObject m_FuseUnitButton;
        public GameObject m_EvolveUnitButton;
    }

    [Serializable] private class DestructibleContext
    {
        public AnimatedContextPanel m_RootNode;
        public GameObject m_DestroyButton;
    }

    [Serializable] private class UpgradeStructureContext
    {
        public AnimatedContextPanel m_RootNode;
        public GameObject m_UpgradeButton;
    }

    /// <summary>
    /// Structure panel with both upgrade and collect; its timer is configured by
    /// ShowUpgradeCollectStructureContext and TutorialDisableStructureButtons.
    /// </summary>
    [Serializable] private class UpgradeCollectStructureContext
    {
        public AnimatedContextPanel m_RootNode;
        public GameObject m_UpgradeButton;
        public GameObject m_CollectButton;
        public ButtonTimer m_CollectButtonTimer;
    }

    /// <summary>
    /// Root nodes are arrays so a mode's HUD can span several panels; all of them are toggled
    /// together, and only the first one's OnAnimDone raises OnHQHudShown.
    /// </summary>
    [Serializable] private class BaseHQContext
    {
        public AnimatedContextPanel[] m_RootNodes;
        public GameObject m_AttackButton;
        public GameObject m_BaseButton;
        public GameObject m_ManageButton;
        public GameObject m_ShopButton;
    }

    [Serializable] private class BaseEditorContext
    {
        public AnimatedContextPanel[] m_RootNodes;
        public GameObject m_HQButton;
        public GameObject m_AddStructureButton;
    }

    [Serializable] private class NewsContext
    {
        public AnimatedContextPanel m_RootNode;
        public GameObject m_NewsButton;
    }

    [Serializable] private class ChallengesContext
    {
        public AnimatedContextPanel m_RootNode;
        public GameObject m_ChallengesButton;
    }

    /// <summary>
    /// Groups every contextual tool panel; ShowContext keeps at most one of their root nodes open,
    /// tracked in m_CurrentToolsContextRootNode.
    /// </summary>
    [Serializable] private class ToolsContext
    {
        public UnitSlotContext m_UnitSlotContext;
        public UnitSlotContext m_HQUnitSlotContext;
        public DestructibleContext m_DestructibleContext;
        public UpgradeStructureContext m_UpgradeStructureContext;
        public UpgradeCollectStructureContext m_UpgradeCollectStructureContext;
    }

    [SerializeField] private BaseHQContext m_BaseHQContext;
    [SerializeField] private BaseEditorContext m_BaseEditorContext;
    [SerializeField] private NewsContext m_NewsContext;
    [SerializeField] private ChallengesContext m_ChallengesContext;
    [SerializeField] private ToolsContext m_ToolsContext;

    [SerializeField] private UIPanel m_StructureContextUIPanel;

    /// <summary>
    /// The tool panel currently open, or null when none is; only ShowContext and HideCurrentContext
    /// write it.
    /// </summary>
    private AnimatedContextPanel m_CurrentToolsContextRootNode;

    /// <summary>
    /// Stops OnNewsStatusChanged being added to the player twice when OnShown runs repeatedly, and
    /// lets unsubscription be skipped when nothing was added.
    /// </summary>
    private bool m_IsNewsSubscribed = false;
    /// <summary>
    /// Optional wrapper for the news click; when null, NewsButtonClicked runs the handler directly.
    /// </summary>
    private BaseEditor.BaseUpdateProvider m_BaseUpdateProvider = null;
    /// <summary>
    /// Set by TutorialDisableBaseButtons so that the next SetStructureBuildButton call is ignored
    /// and the tutorial's disabled state survives one update.
    /// </summary>
    private bool m_HideBuildButtonOnce = false;

    /// <summary>
    /// Localisation keys used as titles for the gift and daily reward popups.
    /// </summary>
    [SerializeField] private string m_GiftRewardTitleLocalisedLabel = "Label_Reward_Gift";
    [SerializeField] private string m_DailyRewardTitleLocalisedLabel = "Label_Reward_Daily";

    /// <summary>
    /// Read by Initialize and the news and challenges visibility checks; only ShowHUD changes it.
    /// </summary>
    private EBaseMode m_BaseMode = EBaseMode.HQEditor;

    /// <summary>
    /// Invoked when the HQHud is shown and the animation is done.
    /// </summary>
    public event System.Action OnHQHudShown;

    public UIPanel ContextUIPanel { get { return m_StructureContextUIPanel; } }

    /// <summary>
    /// Like the other listener properties, this calls NGUI's UIEventListener.Get on every access,
    /// which returns the button's listener and adds one if the button has none.
    /// </summary>
    public UIEventListener HQButtonListener { get { return UIEventListener.Get(m_BaseEditorContext.m_HQButton); } }

    /// <summary>
    /// Each call adds a new anonymous handler that cannot be removed later, so calling this twice
    /// fires the callback twice per click; one callback serves both the normal and HQ set buttons.
    /// </summary>
    public void AddSetUnitEvent(Action a_Callback)
    {
        UIEventListener.Get(m_ToolsContext.m_UnitSlotContext.m_SetUnitButton).onClick += (a_GameObject) => { a_Callback.Invoke(); };
        UIEventListener.Get(m_ToolsContext.m_HQUnitSlotContext.m_SetUnitButton).onClick += (a_GameObject) => { a_Callback.Invoke(); };
    }

    /// <summary>
    /// Only the normal slot gets a remove handler; the HQ slot's remove button is never wired or
    /// shown.
    /// </summary>
    public void AddRemoveUnitEvent(Action a_Callback)
    {
        UIEventListener.Get(m_ToolsContext.m_UnitSlotContext.m_RemoveUnitButton).onClick += (a_GameObject) => { a_Callback.Invoke(); };
    }

    public void AddEvolveUnitEvent(Action a_Callback)
    {
        UIEventListener.Get(m_ToolsContext.m_UnitSlotContext.m_EvolveUnitButton).onClick += (a_GameObject) => { a_Callback.Invoke(); };
        UIEventListener.Get(m_ToolsContext.m_HQUnitSlotContext.m_EvolveUnitButton).onClick += (a_GameObject) => { a_Callback.Invoke(); };
    }

    public void AddFuseUnitEvent(Action a_Callback)
    {
        UIEventListener.Get(m_ToolsContext.m_UnitSlotContext.m_FuseUnitButton).onClick += (a_GameObject) => { a_Callback.Invoke(); };
        UIEventListener.Get(m_ToolsContext.m_HQUnitSlotContext.m_FuseUnitButton).onClick += (a_GameObject) => { a_Callback.Invoke(); };
    }

    /// <summary>
    /// The callback receives the clicked upgrade button's GameObject, so one handler can serve both
    /// upgrade panels.
    /// </summary>
    public void AddUpgradeStructureEvent(Action<GameObject> a_Callback)
    {
        UIEventListener.Get(m_ToolsContext.m_UpgradeStructureContext.m_UpgradeButton).onClick += (a_GameObject) => { a_Callback.Invoke(a_GameObject); };
        UIEventListener.Get(m_ToolsContext.m_UpgradeCollectStructureContext.m_UpgradeButton).onClick += (a_GameObject) => { a_Callback.Invoke(a_GameObject); };
    }

    public UIEventListener AddStructureButtonListener { get{ return UIEventListener.Get(m_BaseEditorContext.m_AddStructureButton);} }

    public UIEventListener DestroyDestructibleButtonListener { get { return UIEventListener.Get(m_ToolsContext.m_DestructibleContext.m_DestroyButton); } }

    public UIEventListener CollectButtonListener { get { return UIEventListener.Get(m_ToolsContext.m_UpgradeCollectStructureContext.m_CollectButton); } }

    public UIEventListener AttackButtonListener { get { return UIEventListener.Get(m_BaseHQContext.m_AttackButton); } }

    public UIEventListener GoToBaseButtonListener { get { return UIEventListener.Get(m_BaseHQContext.m_BaseButton); } }

    public UIEventListener ManageButtonListener { get { return UIEventListener.Get(m_BaseHQContext.m_ManageButton); } }

    public UIEventListener ShopButtonListener { get {   return UIEventListener.Get(m_BaseHQContext.m_ShopButton);   } }

    public UIEventListener NewsButtonListener { get { return UIEventListener.Get(m_NewsContext.m_NewsButton); } }

    public UIEventListener ChallengesButtonListener { get { return UIEventListener.Get(m_ChallengesContext.m_ChallengesButton); } }

    /// <summary>Sets the <see cref="BaseEditor.BaseUpdateProvider"/>.</summary>
    public void SetBaseUpdateProvider(BaseEditor.BaseUpdateProvider a_BaseUpdateProvider)
    {
        m_BaseUpdateProvider = a_BaseUpdateProvider;
    }

    void Start()
    {
        Initialize();
    }

    private void Initialize()
    {
        // At Start the current tool panel is normally null, so these all pass false; if
        // ShowContext ran earlier, only that panel gets true.
        m_ToolsContext.m_UnitSlotContext.m_RootNode.SetInitialState(m_CurrentToolsContextRootNode == m_ToolsContext.m_UnitSlotContext.m_RootNode);
        m_ToolsContext.m_HQUnitSlotContext.m_RootNode.SetInitialState(m_CurrentToolsContextRootNode == m_ToolsContext.m_HQUnitSlotContext.m_RootNode);
        m_ToolsContext.m_DestructibleContext.m_RootNode.SetInitialState(m_CurrentToolsContextRootNode == m_ToolsContext.m_DestructibleContext.m_RootNode);
        m_ToolsContext.m_UpgradeStructureContext.m_RootNode.SetInitialState(m_CurrentToolsContextRootNode == m_ToolsContext.m_UpgradeStructureContext.m_RootNode);
        m_ToolsContext.m_UpgradeCollectStructureContext.m_RootNode.SetInitialState(m_CurrentToolsContextRootNode == m_ToolsContext.m_UpgradeCollectStructureContext.m_RootNode);

        // The editor and HQ groups start open according to m_BaseMode, which defaults to HQEditor,
        // so by default the HQ group gets true and the editor group false.
        foreach (AnimatedContextPanel rootNode in m_BaseEditorContext.m_RootNodes)
        {
            rootNode.SetInitialState(m_BaseMode == EBaseMode.BaseEditor);
        }

        foreach (AnimatedContextPanel rootNode in m_BaseHQContext.m_RootNodes)
        {
            rootNode.SetInitialState(m_BaseMode == EBaseMode.HQEditor);
        }

        // Only the first HQ root node's animation completion is listened to; the Length check
        // avoids indexing an empty array, and OnDestroy removes the handler again.
        if (m_BaseHQContext.m_RootNodes.Length > 0)
        {
            m_BaseHQContext.m_RootNodes[0].OnAnimDone += OnHQAnimDone;
        }

        Player player;
        // Without a player instance the news panel starts closed, since HasNews cannot be read.
        if (Player.TryGetInstance(out player))
        {
            m_NewsContext.m_RootNode.SetInitialState((m_BaseMode == EBaseMode.HQEditor) && player.HasNews);
        }
        else
        {
            m_NewsContext.m_RootNode.SetInitialState(false);
        }

        // Challenges start visible only in HQ mode once the tutorial is complete.
        m_ChallengesContext.m_RootNode.SetInitialState((m_BaseMode == EBaseMode.HQEditor) && TutorialUtils.IsTutorialCompleted());
    }

    protected override void OnShown()
    {
        // Subscribes first, then refreshes both buttons from current state, so changes made while
        // the screen was hidden are picked up.
        TrySubscribeToNewsAndChallenges();
        UpdateNewsButton();
        UpdateChallengesButtonVisibility();
    }

    protected override void OnHidden()
    {
        TryUnsubscribeToNewsAndChallenges();
    }

    private void OnDestroy()
    {
        // Unsubscribing here also covers destruction without a prior OnHidden; the subscription
        // flag makes the news part a no-op if it already ran.
        m_BaseUpdateProvider = null;
        TryUnsubscribeToNewsAndChallenges();

        // Failsafe to ensure we remove the event
        if (m_BaseHQContext.m_RootNodes.Length > 0 && m_BaseHQContext.m_RootNodes[0] != null)
        {
            m_BaseHQContext.m_RootNodes[0].OnAnimDone -= OnHQAnimDone;
        }
    }
    
    /// <summary>
    /// Try to subscribe to the player events for News and Challenges, if the player exists.
    /// </summary>
    private void TrySubscribeToNewsAndChallenges()
    {
        Player player;
        if (Player.TryGetInstance(out player))
        {
            if (!m_IsNewsSubscribed)
            {
                m_IsNewsSubscribed = true;
                player.OnNewsStatusChanged += OnNewsStatusChanged;
            }

            // The challenges button handles its own player subscription; it is looked up on each
            // call and skipped if the component is absent.
            ChallengesButton playerChallengesButton = m_ChallengesContext.m_ChallengesButton.GetComponent<ChallengesButton>();
            if (playerChallengesButton != null)
            {
                playerChallengesButton.SubscribeToPlayer();
            }
        }
    }

    /// <summary>
    /// Try to unsubscribe from the player events for News and Challenges, if the player exists and we have subscribed previously.
    /// </summary>
    private void TryUnsubscribeToNewsAndChallenges()
    {
        Player player;
        if (Player.TryGetInstance(out player))
        {
            if (m_IsNewsSubscribed)
            {
                m_IsNewsSubscribed = false;
                player.OnNewsStatusChanged -= OnNewsStatusChanged;
            }

            // Null-checked because this also runs from OnDestroy, when the button may already be
            // destroyed.
            if (m_ChallengesContext.m_ChallengesButton != null)
            {
                ChallengesButton playerChallengesButton = m_ChallengesContext.m_ChallengesButton.GetComponent<ChallengesButton>();
                if (playerChallengesButton != null)
                {
                    playerChallengesButton.UnsubscribeFromPlayer();
                }
            }
        }
    }

    /// <summary>
    /// Called when the News Status has changed. Will update the News Button based on the news status.
    /// </summary>
    /// <param name="a_HasNews">True if news is available; otherwise, false.</param>
    private void OnNewsStatusChanged(bool a_HasNews)
    {
        // The argument is ignored; UpdateNewsButton rereads HasNews and also applies the HQ-mode
        // condition.
        UpdateNewsButton();
    }

    /// <summary>
    /// Updates the News Button's visibility based on our news status.
    /// The News Button should only be visible in the HQ.
    /// </summary>
    private void UpdateNewsButton()
    {
        bool isInHQ = (m_BaseMode == BaseEditorHudScreen.EBaseMode.HQEditor);
        // Example: in BaseEditor mode the news panel closes even when HasNews is true.
        SetNewsButton(isInHQ && Player.Get().HasNews);
    }

    /// <summary>
    /// Sets the News Button to the state given.
    /// </summary>
    /// <param name="a_On">True if the Button should be show in its 'New!' mode; otherwise, false.</param>
    private void SetNewsButton(bool a_On)
    {
        m_NewsContext.m_RootNode.SetPanel(a_On);
    }

    /// <summary>
    /// Updates the Challenges Button's visiblity based on whether the tutorial is complete or not.
    /// Challenges should only show in the HQ, and only once the player has completed the tutorial.
    /// </summary>
    private void UpdateChallengesButtonVisibility()
    {
        bool isInHQ = (m_BaseMode == BaseEditorHudScreen.EBaseMode.HQEditor);
        SetChallengesButtonVisible(isInHQ && TutorialUtils.IsTutorialCompleted());
    }

    /// <summary>
    /// Sets the Challenges Button visible if the parameter given is true; otherwise, false.
    /// If the Button is set visible we will refresh its state.
    /// </summary>
    /// <param name="a_Visible">True if the Challenges Button should be visible; otherwise, false.</param>
    private void SetChallengesButtonVisible(bool a_Visible)
    {
        // The challenge state is refreshed only when showing, and before the panel opens, so it
        // appears with current data.
        if (a_Visible)
        {
            ChallengesButton challengesButton = m_ChallengesContext.m_ChallengesButton.GetComponent<ChallengesButton>();
            if (challengesButton != null)
            {
                challengesButton.RefreshState();
            }
        }

        m_ChallengesContext.m_RootNode.SetPanel(a_Visible);
    }

    /// <summary>
    /// Sets the visibility of the base editor buttons.
    /// </summary>
    /// <param name="a_Visible"></param>
    public void SetVisibility(bool a_Visible)
    {
        // Only the base editor group is affected; the HQ group and the tool panels keep their
        // state.
        foreach (AnimatedContextPanel rootNode in m_BaseEditorContext.m_RootNodes)
        {
            rootNode.SetPanel(a_Visible);
        }
    }

    public void ShowUnitSlotContext(bool a_UnitIsMandatory, AvailableUnit a_Unit)
    {
        // A null unit leaves both flags false, so fuse and evolve are disabled, and in the normal
        // slot remove is disabled too, while set stays available.
        bool isUnitValid = (a_Unit != null);
        bool unitCanEvolve = false;
        bool unitCanFuse = false;

        if (isUnitValid)
        {
            unitCanEvolve = FusionFunctions.CanEvolveUnit(a_Unit);
            bool unitNeedsFusion = !FusionFunctions.IsUnitMaxRarityLevel(a_Unit);
            // Fuse is allowed when the unit can evolve or is below max rarity. Example: a
            // max-rarity unit that can evolve keeps fuse enabled; a max-rarity unit that cannot
            // evolve gets it disabled.
            unitCanFuse = unitCanEvolve || unitNeedsFusion;
        }

        // A mandatory slot uses the HQ panel variant, where no remove button is activated or
        // enabled.
        if (a_UnitIsMandatory)
        {
            m_ToolsContext.m_HQUnitSlotContext.m_SetUnitButton.SetActive(true);

            UICommon.SetButtonEnabled(m_ToolsContext.m_HQUnitSlotContext.m_FuseUnitButton, isUnitValid && unitCanFuse);
            UICommon.SetButtonEnabled(m_ToolsContext.m_HQUnitSlotContext.m_EvolveUnitButton, isUnitValid && unitCanEvolve);

            // Buttons are configured before ShowContext opens the panel, which also closes any
            // other open tool panel.
            ShowContext(m_ToolsContext.m_HQUnitSlotContext.m_RootNode);
        }
        else
        {
            m_ToolsContext.m_UnitSlotContext.m_SetUnitButton.SetActive(true);
            m_ToolsContext.m_UnitSlotContext.m_RemoveUnitButton.SetActive(true);

            UICommon.SetButtonEnabled(m_ToolsContext.m_UnitSlotContext.m_FuseUnitButton, isUnitValid && unitCanFuse);
            UICommon.SetButtonEnabled(m_ToolsContext.m_UnitSlotContext.m_EvolveUnitButton, isUnitValid && unitCanEvolve);
            UICommon.SetButtonEnabled(m_ToolsContext.m_UnitSlotContext.m_RemoveUnitButton, isUnitValid);

            ShowContext(m_ToolsContext.m_UnitSlotContext.m_RootNode);
        }
    }

    /// <summary>
    /// a_Enabled only greys out the destroy button; the panel and the button are shown either way.
    /// </summary>
    public void ShowDestructibleContext(bool a_Enabled)
    {
        ShowContext(m_ToolsContext.m_DestructibleContext.m_RootNode);
        m_ToolsContext.m_DestructibleContext.m_DestroyButton.SetActive(true);
        UICommon.SetButtonEnabled(m_ToolsContext.m_DestructibleContext.m_DestroyButton, a_Enabled);
    }

    public void ShowUpgradeStructureContext(bool a_Enabled)
    {
        ShowContext(m_ToolsContext.m_UpgradeStructureContext.m_RootNode);
        m_ToolsContext.m_UpgradeStructureContext.m_UpgradeButton.SetActive(true);
        UICommon.SetButtonEnabled(m_ToolsContext.m_UpgradeStructureContext.m_UpgradeButton, a_Enabled);
    }

    /// <summary>
    /// The collect timing arguments take effect only when a_CanCollect is true.
    /// </summary>
    public void ShowUpgradeCollectStructureContext(bool a_CanUpgrade, bool a_CanCollect, float a_SecondsUntilEnabled, float a_ButtonDisabledTimeDuration)
    {
        ShowContext(m_ToolsContext.m_UpgradeCollectStructureContext.m_RootNode);
        
        m_ToolsContext.m_UpgradeCollectStructureContext.m_UpgradeButton.SetActive(true);
        UICommon.SetButtonEnabled(m_ToolsContext.m_UpgradeCollectStructureContext.m_UpgradeButton, a_CanUpgrade);

        m_ToolsContext.m_UpgradeCollectStructureContext.m_CollectButton.SetActive(true);
        UICommon.SetButtonEnabled(m_ToolsContext.m_UpgradeCollectStructureContext.m_CollectButton, a_CanCollect);

        ButtonTimer collectButtonTimer = m_ToolsContext.m_UpgradeCollectStructureContext.m_CollectButtonTimer;
        // Example: a_CanCollect false with 5 and 10 passed still gives the timer Mathf.Infinity
        // for both values, so those arguments are ignored.
        collectButtonTimer.SetDisabledTimeDuration(a_CanCollect ? a_ButtonDisabledTimeDuration : Mathf.Infinity);
        collectButtonTimer.SetSecondsUntilEnabled(a_CanCollect ? a_SecondsUntilEnabled : Mathf.Infinity);
    }

    /// <summary>
    /// Safe to call with nothing open: HideContext ignores null, and the current node is then
    /// cleared.
    /// </summary>
    public void HideCurrentContext()
    {
        HideContext(m_CurrentToolsContextRootNode);
        m_CurrentToolsContextRootNode = null;
    }

    private void ShowContext(AnimatedContextPanel a_ContextRootNode)
    {
        // Switching to a different panel closes the previous one first; asking for the panel
        // already open skips the hide and just calls SetPanel(true) on it again.
        if (m_CurrentToolsContextRootNode != a_ContextRootNode)
        {
            HideCurrentContext();
            m_CurrentToolsContextRootNode = a_ContextRootNode;
        }

        a_ContextRootNode.SetPanel(true);
    }

    private void HideContext(AnimatedContextPanel a_ContextRootNode)
    {
        if (a_ContextRootNode != null)
        {
            a_ContextRootNode.SetPanel(false);
        }
    }

    /// <summary>
    /// Shows the Heads-up Display for the base mode given.
    /// </summary>
    public void ShowHUD(EBaseMode a_BaseMode)
    {
        // The mode is stored before the switch so the news and challenges updates below read the
        // new value.
        m_BaseMode = a_BaseMode;

        // This only opens the new mode's group and closes nothing.
        switch (m_BaseMode)
        {
            case EBaseMode.HQEditor:
                {
                    foreach (AnimatedContextPanel contextNode in m_BaseHQContext.m_RootNodes)
                    {
                        contextNode.SetPanel(true);
                    }
                    break;
                }

            case EBaseMode.BaseEditor:
                {
                    foreach (AnimatedContextPanel contextNode in m_BaseEditorContext.m_RootNodes)
                    {
                        contextNode.SetPanel(true);
                    }
                    break;
                }

            default:
                {
                    Debug.LogError(string.Format("Unexpected BaseMode. Mode: {0}", m_BaseMode), this);
                    break;
                }
        }

        // Need to update the state of our News and Challenges buttons now we know what mode we are in
        UpdateNewsButton();
        UpdateChallengesButtonVisibility();
    }

    /// <summary>
    /// Hides the Heads-up Display for the base mode given.
    /// </summary>
    public void HideHUD(EBaseMode a_BaseMode)
    {
        switch (a_BaseMode)
        {
            case EBaseMode.HQEditor:
                {
                    foreach (AnimatedContextPanel contextNode in m_BaseEditorContext.m_RootNodes)
                    {
                        contextNode.SetPanel(false);
                    }
                    break;
                }

            case EBaseMode.BaseEditor:
                {
                    foreach (AnimatedContextPanel contextNode in m_BaseHQContext.m_RootNodes)
                    {
                        contextNode.SetPanel(false);
                    }
                    break;
                }

            default:
                {
                    Debug.LogError(string.Format("Unexpected BaseMode. Mode: {0}", m_BaseMode), this);
                    break;
                }
        }

        // In every mode the news and challenges buttons are closed; ShowHUD reopens them when its
        // mode conditions hold.
        SetNewsButton(false);
        SetChallengesButtonVisible(false);
    }

    public void SetStructureBuildButton(bool a_Enabled)
    {
        // Example: after TutorialDisableBaseButtons(true, …), the next call here returns without
        // touching the button and clears the flag; the call after that applies normally.
        if (m_HideBuildButtonOnce)
        {
            m_HideBuildButtonOnce = false;
            return;
        }

        UICommon.SetButtonEnabled(m_BaseEditorContext.m_AddStructureButton, a_Enabled);
    }

    private bool TryShowArsenalWarning(List<ItemContent> a_DailyGacha, List<ItemContent> a_Gifts, Action a_OnOk)
    {
        // A warning is attempted when daily rewards contain a unit, or when gifts contain a unit
        // and an OK popup exists; otherwise false means there is no popup to wait for.
        if (ItemContent.ContainsUnit(a_DailyGacha) || (ItemContent.ContainsUnit(a_Gifts) && PopupManager.Get().OkPopup != null))
        {
            return UICommon.TryShowArsenalWarning(PopupManager.Get().OkPopup, a_OnOk);
        }

        return false;
    }

    public void NewsButtonClicked()
    {
        // With a provider set, the news handler is handed to it as a callback instead of running
        // immediately.
        if(m_BaseUpdateProvider != null)
        {
            m_BaseUpdateProvider.Invoke(OnNewsButtonClicked);
        }
        else
        {
            OnNewsButtonClicked();
        }
    }

    private void OnNewsButtonClicked()
    {
        // The waiting screen stays up until the news coroutine starts or GetNews gives up.
        PopupManager.Get().ShowWaitingScreen();

        // Starting the count at 1 with a limit of 3 allows at most three requests in total.
        const int kRecursionCount = 1;
        const int kRecursionLimit = 3;
        GetNews(kRecursionCount, kRecursionLimit);
    }

    private void GetNews(int a_RecursionCount, int a_RecursionLimit)
    {
        Player.Get().GetNews((a_DailyGacha, a_Gifts, a_NewInvites, a_NewAllies, a_NewlyCompletedChallenges) =>
        {
            StartDisplayNewsCoroutine(a_DailyGacha, a_Gifts, a_NewInvites, a_NewAllies, a_NewlyCompletedChallenges);
        },
        (a_ErrorCode) =>
        {
            // Trace: counts 1 and 2 retry on GiftQueueInUse; at count 3 the limit is reached and
            // the waiting screen is hidden. Any other error code hides it at once.
            bool isRecursionLimitExceded = (a_RecursionCount >= a_RecursionLimit);
            bool isValidToRecursReGetNews = (a_ErrorCode == ServerAPI.EErrorCode.GiftQueueInUse && !isRecursionLimitExceded);
            if (isValidToRecursReGetNews)
            {
                GetNews(a_RecursionCount + 1, a_RecursionLimit);
            }
            else
            {
                PopupManager.Get().HideWaitingScreen();
            }
        });
    }

    private void StartDisplayNewsCoroutine(List<ItemContent> a_DailyGacha, List<ItemContent> a_Gifts, int newInvites, List<Ally> newAllies, List<ChallengeProgress> a_NewlyCompletedChallenges)
    {
        StartCoroutine(DisplayNewsCoroutine(a_DailyGacha, a_Gifts, newInvites, newAllies, a_NewlyCompletedChallenges));
    }

    private IEnumerator DisplayNewsCoroutine(List<ItemContent> a_DailyGacha, List<ItemContent> a_Gifts, int newInvites, List<Ally> newAllies, List<ChallengeProgress> a_NewlyCompletedChallenges)
    {
        // On success the waiting screen is hidden here; the error path in GetNews hides it there.
        PopupManager.Get().HideWaitingScreen();

        // The lists are read without null checks, so the news callback must supply non-null lists.
        bool isDailyRewardAvailable = a_DailyGacha.Count > 0;
        bool isGiftAvailable = a_Gifts.Count > 0;
        // Any non-zero invite count counts as news.
        bool isNewInvitesAvailable = newInvites != 0;
        bool isNewAlliesAvailable = newAllies.Count > 0;
        
        // Make sure we have news available (ie. Daily rewards like gacha, or new gifts, or new invites, or new allies)
        bool hasNews = isDailyRewardAvailable || isGiftAvailable || isNewInvitesAvailable || isNewAlliesAvailable;
        if (!hasNews)
        {
            // No news is still news, check the status of our arsenal hard cap
            bool hasReachedUnitsHardCap = Player.Get().HasReachedUnitsHardCap;
            bool playerHasNews = Player.Get().HasNews;
            // With no news items, the hard-cap warning appears only if the player is at the unit
            // hard cap and the player's own news flag is still set.
            if (hasReachedUnitsHardCap && playerHasNews)
            {
                UICommon.ShowArsenalHardCapWarning(PopupManager.Get().OkPopup);
            }
        }
        else
        {
            // The daily reward guide is triggered before any popup whenever news exists, guides
            // are on and that guide is not yet completed.
            if (TutorialUtils.AreGuidesEnabled() && !Player.Get().IsGuideCompleted(Player.EGuides.DailyReward))
            {
                TutorialUtils.TriggerGuide(Player.EGuides.DailyReward);
            }

            // Daily bonus popup
            if (isDailyRewardAvailable)
            {
                //set the time when the daily bonus was collected
                PlayerPrefs.SetString(LocalNotificationScheduler.GachaCollectTimeKey, ServerDataUtils.ToEpochTime(Player.Get().NowUTC).ToString());
            }
            // Each popup step sets a flag from its close callback and the coroutine yields one
            // frame at a time until the flag is set, so popups appear strictly one after another;
            // this wait happens even when a_DailyGacha is empty.
            bool dailyClosed = false;
            Popups.ShowRewardPopups(PopupManager.Get().RewardPopup, m_DailyRewardTitleLocalisedLabel, a_DailyGacha, () =>
            {
                dailyClosed = true;
            });
            while (!dailyClosed)
            {
                yield return null;
            }

            // Rewards popups for gifts received
            IEnumerator giftsEnumerator = DisplayGifts(a_Gifts);
            // Nested iterators are stepped by hand and their yields forwarded, so gift popups run
            // inside this coroutine without a separate StartCoroutine.
            while (giftsEnumerator.MoveNext())
            {
                yield return giftsEnumerator.Current;
            }

            // Arsenal Warning popup
            bool arsenalWarningClosed = false;
            // The flag starts as the inverse of whether a warning was shown: if none was, there is
            // nothing to wait for.
            arsenalWarningClosed = !TryShowArsenalWarning(a_DailyGacha, a_Gifts, () =>
            {
                arsenalWarningClosed = true;
            });
            while (!arsenalWarningClosed)
            {
                yield return null;
            }

            // Allies popup
            IEnumerator alliesEnumerator = ShowNewAllies(newAllies);
            while (alliesEnumerator.MoveNext())
            {
                yield return alliesEnumerator.Current;
            }

            // Invitations popup
            bool invitesPopupClosed = false;
            // ShowNewInvites calls the callback at once when there are no invites, so this wait
            // ends immediately.
            ShowNewInvites(newInvites, () =>
            {
                invitesPopupClosed = true;
            });
            while (!invitesPopupClosed)
            {
                yield return null;
            }

            // Challenges complete popups
            bool challengeCompletePopupsClosed = false;
            Popups.ShowChallengeCompletePopups(a_NewlyCompletedChallenges, null, () => 
            {
                challengeCompletePopupsClosed = true;
            });
            while (!challengeCompletePopupsClosed)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Only gifts whose source is an ItemSourceGift get a popup; other items in the list are
    /// skipped without waiting.
    /// </summary>
    private IEnumerator DisplayGifts(List<ItemContent> a_Gifts)
    {
        bool closed;
        foreach (ItemContent item in a_Gifts)
        {
            ItemSourceGift source = item.Source as ItemSourceGift;
            if (source != null)
            {
                string gifterID = source.UserID;
                closed = false;
                PopupManager.Get().RewardPopup.Activate(item, m_GiftRewardTitleLocalisedLabel, "$" + gifterID, () => { closed = true; });
                while (!closed)
                {
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// a_PopupClosed is passed as the popup's second callback and is also called first by the OK
    /// action, so choosing to view invites still ends the coroutine's wait before navigating.
    /// </summary>
    private void ShowNewInvites(int a_NewInvites, Action a_PopupClosed)
    {
        const bool kWrap = true;
        if (a_NewInvites > 0)
        {
            // give the player the option to go to their invites right there using this popup
            Action onOk = () =>
            {
                Utils.SafeCall(a_PopupClosed);
                // OK opens the allies screen on its invites tab through the owning menu.
                AlliesScreen alliesScreen = OwnerMenu.GetScreen<AlliesScreen>();
                alliesScreen.ShowAlliesScreen(AlliesScreen.AllyTab.Invites);
                OwnerMenu.GoToScreen(alliesScreen);
            };
            NewInvitesPopup newInvitesPopup = PopupManager.Get().NewInvitesPopup;
            // Message texts are passed empty and filled in afterwards through the popup's
            // localised labels.
            newInvitesPopup.ActivateWithTitle("Label_NewInvitationsTitle", string.Empty, string.Empty, string.Empty, onOk, a_PopupClosed, kWrap);
            UILocalize messageText = newInvitesPopup.GetMessageLabelText();
            messageText.key = "Label_NumInvitations";
            // The invitation count is substituted into the Label_NumInvitations text.
            messageText.ReplacekeyWithString("Replace_NumInvitations", a_NewInvites.ToString());

            string message2Text;
            // Example: 1 invite selects the singular key, 3 invites select the plural one.
            if (a_NewInvites > 1)
            {
                message2Text = "Label_NewInvitations";
            }
            else
            {
                message2Text = "Label_NewInvitation";
            }

            newInvitesPopup.GetMessage2LabelText().key = message2Text;
        }
        else
        {
            // With no invites the callback fires at once so the caller's wait does not stall.
            Utils.SafeCall(a_PopupClosed);
        }
    }

    /// <summary>
    /// One ally popup at a time; each waits for its close callback, which receives the ally but
    /// ignores it.
    /// </summary>
    private IEnumerator ShowNewAllies(List<Ally> a_NewAllies)
    {
        bool popupClosed;
        foreach (Ally ally in a_NewAllies)
        {
            popupClosed = false;
            PopupManager.Get().NewAllyPopup.Activate(ally, (Ally newAlly) => { popupClosed = true; });
            while (!popupClosed)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Arguments mean disable, so each is inverted into an enabled state; news and challenges are
    /// hidden whatever the arguments.
    /// </summary>
    public void TutorialDisableHQButtons(bool a_Attack, bool a_Base, bool a_Manage, bool a_Shop)
    {
        UICommon.SetButtonEnabled(m_BaseHQContext.m_AttackButton, !a_Attack);
        UICommon.SetButtonEnabled(m_BaseHQContext.m_BaseButton, !a_Base);
        UICommon.SetButtonEnabled(m_BaseHQContext.m_ManageButton, !a_Manage);
        UICommon.SetButtonEnabled(m_BaseHQContext.m_ShopButton, !a_Shop);
        TutorialDisableNewsButton(true);
        TutorialDisableChallengesButton(true);
    }

    public void TutorialDisableUnitButtons(bool a_Evolve, bool a_Fuse, bool a_Set)
    {
        UICommon.SetButtonEnabled(m_ToolsContext.m_HQUnitSlotContext.m_EvolveUnitButton, !a_Evolve);
        UICommon.SetButtonEnabled(m_ToolsContext.m_HQUnitSlotContext.m_FuseUnitButton, !a_Fuse);
        UICommon.SetButtonEnabled(m_ToolsContext.m_HQUnitSlotContext.m_SetUnitButton, !a_Set);
    }

    /// <summary>
    /// Disabling build also sets m_HideBuildButtonOnce so the next SetStructureBuildButton cannot
    /// re-enable it straight away; passing false clears that flag.
    /// </summary>
    public void TutorialDisableBaseButtons(bool a_Build, bool a_HQ)
    {
        UICommon.SetButtonEnabled(m_BaseEditorContext.m_AddStructureButton, !a_Build);
        UICommon.SetButtonEnabled(m_BaseEditorContext.m_HQButton, !a_HQ);
        m_HideBuildButtonOnce = a_Build;
    }

    public void TutorialDisableStructureButtons(bool a_Upgrade, bool a_Collect)
    {
        UICommon.SetButtonEnabled(m_ToolsContext.m_UpgradeCollectStructureContext.m_UpgradeButton, !a_Upgrade);
        m_ToolsContext.m_UpgradeCollectStructureContext.m_CollectButtonTimer.SetSecondsUntilEnabled(-1.0f);
        UICommon.SetButtonEnabled(m_ToolsContext.m_UpgradeCollectStructureContext.m_CollectButton, !a_Collect);
    }

    /// <summary>
    /// Example: passing true closes the news panel; passing false opens it regardless of HasNews or
    /// mode.
    /// </summary>
    public void TutorialDisableNewsButton(bool a_News)
    {
        SetNewsButton(!a_News);
    }

    /// <summary>
    /// Passing false makes the challenges button visible and refreshes it, even outside the HQ or
    /// before the tutorial is complete.
    /// </summary>
    public void TutorialDisableChallengesButton(bool a_Challenges)
    {
        SetChallengesButtonVisible(!a_Challenges);
    }

    /// <summary>
    /// Called when the Animation for the HQ HUD has been completed.
    /// Simply calls the OnHQHudShown event if it is not null.
    /// </summary>
    private void OnHQAnimDone()
    {
        if (OnHQHudShown != null)
        {
            OnHQHudShown();
        }
    }
}
