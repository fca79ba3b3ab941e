/*
 * Drives a four-tab social screen: the player's allies, recommended players, incoming invites and
 * a username search. ShowAlliesScreen ticks one tab checkbox, and OnShown enters whichever tab is
 * ticked. Entering a tab switches node groups and starts a server load behind the shared waiting
 * screen. Server replies fill two static ally lists that the recommended and invites grids read
 * directly, so those caches persist after the screen closes. Ally popups lead to remove, gift,
 * invite, accept and decline requests, whose callbacks hide the waiting screen, show result popups
 * and update the cached lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AlliesScreen : ScreenBase
{
    /// <summary>
    /// None (-1) means no tab has been entered. OnShown uses it to tell a fresh showing from a
    /// return to an already set-up screen.
    /// </summary>
    public enum AllyTab
    {
        None = -1,
        Allies,
        Recommended,
        Invites,
        Search
    }

    /// <summary>
    /// Localisation keys passed to the OK and OK/Cancel popups. Title and body are separate keys,
    /// and several pairs reuse the same key.
    /// </summary>
    const string m_RemoveAllyConfirmationTitleLabel = "Label_RemoveAllyConfirmation_Title";
    const string m_RemoveAllyConfirmationLabel = "Label_RemoveAllyConfirmation";
    const string m_GiftAllyConfirmationTitleLabel = "Label_ConfirmGift_Title";
    const string m_GiftAllyConfirmationLabel = "Label_ConfirmGift";
    const string m_MyAlliesString = "Label_MyAllies";
    const string m_RecommendedAlliesString = "Label_RecommendedAllies";
    const string m_MyInvitesString = "Label_MyInvites";
    const string m_FindUserString = "Label_FindUser";
    const string m_InviteSentTitleLabel = "Label_InviteSent_Title";
    const string m_InviteSentLabel = "Label_InviteSent";
    const string m_InviteFailedTitleLabel = "Label_InviteFailed_Title";
    const string m_InviteFailedLabel = "Label_InviteFailed";
    const string m_NoLongerAllyTitleLabel = "Label_Error_NoLongerAlly_Title";
    const string m_NoLongerAllyLabel = "Label_Error_NoLongerAlly";
    const string m_YourAllyListIsFullTitleLabel = "Label_Error_YourAllyListIsFull_Title";
    const string m_YourAllyListIsFullLabel = "Label_Error_YourAllyListIsFull";
    const string m_AlreadyAllyTitleLabel = "Label_Error_AlreadyAlly_Title";
    const string m_AlreadyAllyLabel = "Label_Error_AlreadyAlly";
    const string m_AlreadyInvitedTitleLabel = "Label_Error_AlreadyInvited_Title";
    const string m_AlreadyInvitedLabel = "Label_Error_AlreadyInvited";
    const string m_InvalidInviteTitleLabel = "Label_Error_InvalidInvite_Title";
    const string m_InvalidInviteLabel = "Label_Error_InvalidInvite";
    const string m_GiftSentTitleLabel = "Label_GiftSent_Title";
    const string m_GiftSentLabel = "Label_GiftSent";
    const string m_GiftNotSentTitleLabel = "Label_GiftNotSent_Title";
    const string m_GiftNotSentLabel = "Label_GiftNotSent";
    const string m_GiftQueueFullTitleLabel = "Label_GiftNotSent_Title";
    const string m_GiftQueueFullLabel = "Label_CannotGiftUnitLimit";
    const string m_GiftQueueInUseTitleLabel = "Label_GiftNotSent_Title";
    const string m_GiftQueueInUseLabel = "Label_CannotGiftUnitLimit";
    const string m_GiftHighLevelUnitToLowLevelAllyTitleLabel = "Label_GiftHighLevelUnitToLowLevelAlly_Title";
    const string m_GiftHighLevelUnitToLowLevelAllyLabel = "Label_GiftHighLevelUnitToLowLevelAlly";
    const string m_InviteAcceptedTitleLabel = "Label_InviteAccepted_Title";
    const string m_InviteAcceptedLabel = "Label_InviteAccepted";
    const string m_InviteAcceptFailedTitleLabel = "Label_InviteAcceptFailed_Title";
    const string m_InviteAcceptFailedLabel = "Label_InviteAcceptFailed";
    const string m_UserNotFoundTitleLabel = "Label_UserNotFound_Title";
    const string m_UserNotFoundLabel = "Label_UserNotFound";
    const string m_OkButton = "Button_OK";
    const string m_CancelButton = "Button_Cancel";
    const string InviteLabel = "Button_Invite";
    const string AcceptLabel = "Button_Accept";
    /// <summary>
    /// These two values are only the starting capacities of the static lists below, not limits.
    /// More entries than this still fit.
    /// </summary>
    const int NumInvitesToReserve = 10;
    const int NumRecommendedAlliesToReserve = 5;
    /// <summary>
    /// Seconds a finished recommended query blocks the next one, counted from when the reply or
    /// failure arrives.
    /// </summary>
    const float m_RecommendedQueryRefreshTimeout = 5.0f;

    /// <summary>
    /// Passed unchanged to SelectUnitScreen as the label of its select button when gifting.
    /// </summary>
    [SerializeField] private string m_LocalisedSelectUnitButtonLabel;
    /// <summary>
    /// These message fields are used as localisation keys on m_NoAlliesMessageLabel, not as display
    /// text.
    /// </summary>
    [SerializeField] private string m_LoadingMessage = "$Loading";
    [SerializeField] private string m_NoAlliesFoundMessage = "$No Allies Found";
    [SerializeField] private string m_NoRecommendedAlliesFoundMessage = "$No Recommended Allies Found";
    [SerializeField] private string m_NoInvitesMessage = "$No Invites";
    [SerializeField] private PageIndicator m_PageIndicator;
    [SerializeField] private UILabel m_AlliesTabLabel;
    [SerializeField] private UILabel m_NumAlliesLabel;

    [SerializeField] private UICheckbox m_MyAlliesTab;
    [SerializeField] private UICheckbox m_RecommendedTab;
    [SerializeField] private UICheckbox m_InvitesTab;
    [SerializeField] private UICheckbox m_FindPlayerTab;

    /// <summary>
    /// Objects shown together with m_NoAlliesMessageLabel when a tab has nothing to list or is
    /// still loading.
    /// </summary>
    [SerializeField] private GameObject[] m_NoAlliesObjects;
    [SerializeField] private UILabel m_NoAlliesMessageLabel;

    [SerializeField] private AllyPopup m_AllyPopUp;
    [SerializeField] private AllyPopup m_AllyRecommendedPopUp;
    [SerializeField] private AllyPopup m_AllyInvitePopUp;
    [SerializeField] private AllyPopup m_AllyFoundPopUp;

    [SerializeField] private AllyLeaderboardList m_LeaderboardList;
    [SerializeField] private AllyList m_RecommendedUIGrid;
    [SerializeField] private GameObject m_RefreshButton;
    [SerializeField] private AllyList m_InvitesUIGrid;
    [SerializeField] private GameObject m_FindAllyButton;
    [SerializeField] private UIInput m_FindAllyInput;

    /// <summary>
    /// One node group per tab. Each tab-entered handler activates its own group and deactivates the
    /// other three.
    /// </summary>
    [SerializeField] private GameObject[] m_MyAlliesNodes;
    [SerializeField] private GameObject[] m_RecommendedNodes;
    [SerializeField] private GameObject[] m_InvitesNodes;
    [SerializeField] private GameObject[] m_FindByJalsatoIDNodes;

    /// <summary>
    /// Static, so the cached invites and recommendations outlive any one screen instance. Awake
    /// hands these same list objects to the grids as SourceList, so the code must only mutate them
    /// (Clear, AddRange, Remove), never reassign them, or the grids would keep showing the old
    /// lists.
    /// </summary>
    private static List<Ally> m_AllyInvitesList = new List<Ally>(NumInvitesToReserve);
    private static List<Ally> m_AllyRecommendedList = new List<Ally>(NumRecommendedAlliesToReserve);

    /// <summary>
    /// Realtime at which another recommended query may start. MinValue lets the first visit query
    /// at once. TryLoadRecommended sets it to MaxValue while a request is pending, then to reply
    /// time plus the timeout.
    /// </summary>
    private float m_NextRecommendedQueryAllowedTime = float.MinValue;
    /// <summary>
    /// Mirrors the refresh button's enabled state, so Update enables the button only once instead
    /// of every frame.
    /// </summary>
    private bool m_RefreshEnabled;
    /// <summary>
    /// True only while the recommended tab is current. Update re-enables the refresh button only
    /// then.
    /// </summary>
    private bool m_RecommendedTabActive;

    /// <summary>
    /// Both popups are looked up through PopupManager on every access rather than cached.
    /// </summary>
    private OkCancelPopup OkPopup { get { return(PopupManager.Get().OkPopup); } }
    private OkCancelPopup ConfirmationPopup { get { return(PopupManager.Get().OkCancelPopup); } } 

    private AlliesScreen.AllyTab m_CurrentTab = AlliesScreen.AllyTab.None;
    private AvailableUnit[] m_AvailableUnits;
    private BaseEditor.BaseUpdateProvider m_BaseUpdateProvider;
    /// <summary>
    /// Receives the slot id of a unit after a successful gift.
    /// </summary>
    Action<int> m_UnitGiftedCallback;

    /// <summary>
    /// Must run before any gift flow: OnGiftUnitChosen indexes m_AvailableUnits, and TryGiftAlly
    /// invokes m_UnitGiftedCallback without a null check. A null provider makes gifts go straight
    /// to the server.
    /// </summary>
    public void Initialise(AvailableUnit[] a_AvailableUnits, System.Action<int> a_UnitGiftedCallback, BaseEditor.BaseUpdateProvider a_BaseUpdateProvider)
    {
        m_AvailableUnits = a_AvailableUnits;
        m_BaseUpdateProvider = a_BaseUpdateProvider;
        m_UnitGiftedCallback = a_UnitGiftedCallback;
    }

    protected override void Awake()
    {
        base.Awake();

        // Overwrites the serialized reference with the first AllyLeaderboardList found in the
        // children. If none exists, the error is logged and the leaderboard selection event is
        // never hooked up.
        m_LeaderboardList = GetComponentInChildren<AllyLeaderboardList>();

        if(m_LeaderboardList == null)
        {
            Debug.LogError("Couldn't find friendslot list element");
        }
        else
        {
            m_LeaderboardList.AllySelectedEvent += OnMyAllySelected;
        }

        UIEventListener.Get(m_MyAlliesTab.gameObject).onClick += this.OnMyAlliesTabEntered;
        UIEventListener.Get(m_RecommendedTab.gameObject).onClick += this.OnRecommendedTabEntered;
        UIEventListener.Get(m_InvitesTab.gameObject).onClick += this.OnInvitesTabEntered;
        UIEventListener.Get(m_FindPlayerTab.gameObject).onClick += this.OnFindAllyTabEntered;
        UIEventListener.Get(m_FindAllyButton).onClick += this.OnFindAllyButtonClicked;
        UIEventListener.Get(m_RefreshButton).onClick += this.OnRefreshRecommendedClicked;

        m_InvitesUIGrid.AllySelectedEvent += OnInvitingAllySelected;
        m_RecommendedUIGrid.AllySelectedEvent += OnRecommendedAllySelected;

        // The validator runs as text is typed and toggles the find button. onSubmit can only
        // disable it, so the button stays enabled only while the typed name validates.
        m_FindAllyInput.validator = ValidateGunstormUsername;
        m_FindAllyInput.onSubmit = DisableIfUserNameNotValid;

        // The grids keep references to the static lists, so later changes show up on the next grid
        // Refresh.
        m_InvitesUIGrid.SourceList = m_AllyInvitesList;
        m_RecommendedUIGrid.SourceList = m_AllyRecommendedList;

        // The find button starts disabled until the validator reports a valid name.
        UICommon.SetButtonEnabled(m_FindAllyButton, false);
    }

    /// <summary>
    /// Only sets checkbox state; nothing is loaded here. It clears all four first so that only one
    /// is ticked. None or any unlisted value leaves all unticked, and OnShown then enters no tab.
    /// Call it before the screen is shown so OnShown sees the choice.
    /// </summary>
    public void ShowAlliesScreen(AlliesScreen.AllyTab a_Tab)
    {
        m_MyAlliesTab.isChecked = false;
        m_RecommendedTab.isChecked = false;
        m_InvitesTab.isChecked = false;
        m_FindPlayerTab.isChecked = false;

        switch(a_Tab)
        {
            case AlliesScreen.AllyTab.Allies:
                {
                    m_MyAlliesTab.isChecked = true;
                    break;
                }
            case AlliesScreen.AllyTab.Recommended:
                {
                    m_RecommendedTab.isChecked = true;
                    break;
                }
            case AlliesScreen.AllyTab.Invites:
                {
                    m_InvitesTab.isChecked = true;
                    break;
                }
            case AlliesScreen.AllyTab.Search:
                {
                    m_FindPlayerTab.isChecked = true;
                    break;
                }

            default:
                break;
        }
    }

    protected override void OnShown()
    {
        // A tab is already set, so the screen is being re-shown, for example after returning from
        // SelectUnitScreen. Returning keeps the current tab and its data instead of reloading.
        // BackPressed resets the tab to None so the next visit starts fresh.
        if(m_CurrentTab != AllyTab.None)
        {
            return;
        }
        
        HideWaitingScreen();
        this.OkPopup.Deactivate();

        // Closes any ally popup left open from an earlier visit.
        m_AllyPopUp.Deactivate();
        m_AllyFoundPopUp.Deactivate();
        m_AllyInvitePopUp.Deactivate();
        m_AllyRecommendedPopUp.Deactivate();

        UICheckbox allies = m_MyAlliesTab;
        UICheckbox invites = m_InvitesTab;
        UICheckbox recommended = m_RecommendedTab;
        UICheckbox find = m_FindPlayerTab;

        // Checked in the order allies, invites, recommended, find; the first ticked tab wins. The
        // null argument stands in for the clicked button, which the handlers ignore.
        if(allies.isChecked)
        {
            OnMyAlliesTabEntered(null);
        }
        else if(invites.isChecked)
        {
            OnInvitesTabEntered(null);
        }
        else if(recommended.isChecked)
        {
            OnRecommendedTabEntered(null);
        }
        else if(find.isChecked)
        {
            OnFindAllyTabEntered(null);
        }

        UpdateNumAlliesLabels();

        // The allies guide is triggered only while guides are enabled and the player hasn't
        // completed it.
        if (TutorialUtils.AreGuidesEnabled() && !Player.Get().IsGuideCompleted(Player.EGuides.Allies))
        {
            TutorialUtils.TriggerGuide(Player.EGuides.Allies);
        }
    }

    private void RefreshMyAllies()
    {
        // Force avatar list to refresh. 
        m_LeaderboardList.Refresh();

        // Shows the loading message until TryLoadAllies' callback replaces it with the no-allies
        // message or hides it.
        ShowNoAlliesNodes(m_LoadingMessage);
        TryLoadAllies();
    }

    /// <summary>
    /// Like the other tab handlers, this sets m_CurrentTab first, then switches grids, node groups
    /// and the header label key. It also clears m_RecommendedTabActive so Update stops managing the
    /// refresh button.
    /// </summary>
    private void OnMyAlliesTabEntered(GameObject a_Button)
    {
        m_CurrentTab = AllyTab.Allies;
        m_PageIndicator.gameObject.SetActive(true);
        m_RecommendedUIGrid.gameObject.SetActive(false);
        m_InvitesUIGrid.gameObject.SetActive(false);
        ShowFindAllyNodes(false);
        ShowRecommendedNodes(false);
        ShowInvitesNodes(false);
        ShowMyAlliesNodes(true);
        HideNoAlliesNodes();
        this.m_AlliesTabLabel.localize.key = m_MyAlliesString;
        this.m_RecommendedTabActive = false;

        // Allies are reloaded from the server on every entry; the invites tab also reloads on
        // every entry, while recommended uses its cache.
        HideWaitingScreen();
        this.OkPopup.Deactivate();

        RefreshMyAllies();
    }

    private void OnRecommendedTabEntered(GameObject a_Button)
    {
        m_CurrentTab = AllyTab.Recommended;
        m_PageIndicator.gameObject.SetActive(true);
        m_RecommendedUIGrid.gameObject.SetActive(true);
        m_InvitesUIGrid.gameObject.SetActive(false);
        ShowInvitesNodes(false);
        ShowFindAllyNodes(false);
        ShowMyAlliesNodes(false);
        ShowRecommendedNodes(true);
        this.m_AlliesTabLabel.localize.key = m_RecommendedAlliesString;
        this.m_RecommendedTabActive = true;

        // Example: a reply at realtime 100 sets the allowed time to 105. Entering the tab at 103
        // leaves the button disabled, and Update enables it at 105 if this tab is still current.
        bool enableRefreshButton = VGTime.realtimeSinceStartup >= m_NextRecommendedQueryAllowedTime;
        EnableRefreshButton(enableRefreshButton);

        // A new query is made only when the cache is empty and the cooldown has passed. Otherwise
        // the cached list is shown, and if it is empty the no-recommended message appears.
        if (m_AllyRecommendedList.Count <= 0 && enableRefreshButton)
        {
            RetrieveRecommendedAllies();
        }
        else
        {
            RefreshRecommendedGrid();
        }
    }

    private void OnRefreshRecommendedClicked(GameObject a_Button)
    {
        // The button may be disabled, but the handler checks the time again, so a click during the
        // cooldown or a pending request does nothing.
        if(VGTime.realtimeSinceStartup >= m_NextRecommendedQueryAllowedTime)
        {
            RetrieveRecommendedAllies();
        }
    }

    private void RetrieveRecommendedAllies()
    {
        // Clears the shared cache and refreshes the grid before the request, so stale entries
        // vanish and the loading message shows while waiting.
        m_AllyRecommendedList.Clear();
        m_RecommendedUIGrid.Refresh(InviteLabel);
        ShowNoAlliesNodes(m_LoadingMessage);

        EnableRefreshButton(false);
        TryLoadRecommended();
    }

    void Update()
    {
        // Runs every frame but acts only once per cooldown: EnableRefreshButton sets
        // m_RefreshEnabled, which makes the condition false again. While a request is pending the
        // allowed time is MaxValue, so the button stays disabled.
        if(!m_RefreshEnabled && m_RecommendedTabActive && VGTime.realtimeSinceStartup >= m_NextRecommendedQueryAllowedTime)
        {
            EnableRefreshButton(true);
        }
    }

    /// <summary>
    /// Keep the button and flag changed together; Update relies on the flag matching the button.
    /// </summary>
    private void EnableRefreshButton(bool a_Enable)
    {
        UICommon.SetButtonEnabled(m_RefreshButton, a_Enable);
        m_RefreshEnabled = a_Enable;
    }

    private void OnInvitesTabEntered(GameObject a_Button)
    {
        m_CurrentTab = AllyTab.Invites;
        m_PageIndicator.gameObject.SetActive(true);
        m_InvitesUIGrid.gameObject.SetActive(true);
        m_RecommendedUIGrid.gameObject.SetActive(false);
        ShowRecommendedNodes(false);
        ShowMyAlliesNodes(false);
        ShowFindAllyNodes(false);
        ShowInvitesNodes(true);
        this.m_AlliesTabLabel.localize.key = m_MyInvitesString;
        this.m_RecommendedTabActive = false;

        // The cached invites are shown at once. If the cache is empty, the loading message
        // replaces the no-invites message that RefreshInvitesGrid just set, until TryLoadInvites'
        // reply arrives.
        RefreshInvitesGrid();

        if(m_AllyInvitesList.Count <= 0)
        {
            ShowNoAlliesNodes(m_LoadingMessage);
        }
        else
        {
            HideNoAlliesNodes();
        }

        // Invites are reloaded from the server on every entry, even when cached ones are shown.
        TryLoadInvites();
    }

    /// <summary>
    /// The search tab has no grid or page indicator; only the find nodes, input and button are
    /// shown.
    /// </summary>
    private void OnFindAllyTabEntered(GameObject a_Button)
    {
        m_CurrentTab = AllyTab.Search;
        m_PageIndicator.gameObject.SetActive(false);
        m_InvitesUIGrid.gameObject.SetActive(false);
        m_RecommendedUIGrid.gameObject.SetActive(false);
        ShowInvitesNodes(false);
        ShowRecommendedNodes(false);
        ShowMyAlliesNodes(false);
        ShowFindAllyNodes(true);
        HideNoAlliesNodes();
        this.m_AlliesTabLabel.localize.key = m_FindUserString;
        this.m_RecommendedTabActive = false;
    }

    private void OnMyAllySelected(Ally a_SelectedAlly)
    {
        // Entries with an empty or null UserID are ignored, so only real allies open the popup.
        if(!string.IsNullOrEmpty(a_SelectedAlly.UserID))
        {
            m_AllyPopUp.Activate(a_SelectedAlly, OnRemoveButtonClicked, OnGiftButtonClicked);
        }
    }

    /// <summary>
    /// Opens the unit picker with this ally captured in both delegates. One runs after confirmation
    /// with the chosen slot id; the other shows the gift confirmation popup and passes the picker's
    /// continuation through.
    /// </summary>
    private void OnGiftButtonClicked(Ally a_SelectedAlly)
    {
        SelectUnitScreen screen = (OwnerMenu.GetScreen<SelectUnitScreen>());
        screen.OpenSelectUnitScreen(m_AvailableUnits, -1, delegate(int a_UnitSlotId)
        {
            OnGiftUnitChosen(a_SelectedAlly, a_UnitSlotId);
        }, UnitAvailabilityState.GetStandardUnitAvailability, m_LocalisedSelectUnitButtonLabel, SelectUnitScreen.ESortingType.DescendingRarityAndLevel, delegate(System.Action a_Confirmed, AvailableUnit a_Unit)
        {
            GiftConfirmation(a_SelectedAlly, a_Unit, a_Confirmed);
        }, true, false, null);
        OwnerMenu.GoToScreen(screen);
    }

    /// <summary>
    /// The popup text is fixed, so the ally and unit aren't used here. OK invokes a_Confirmed,
    /// which lets the picker continue; Cancel does nothing.
    /// </summary>
    void GiftConfirmation(Ally a_SelectedAlly, AvailableUnit a_SelectedUnit, System.Action a_Confirmed)
    {
        string title;
        string finalString;

        title = m_GiftAllyConfirmationTitleLabel;
        finalString = m_GiftAllyConfirmationLabel;

        ConfirmationPopup.ActivateWithTitle(title, finalString, m_OkButton, m_CancelButton, a_Confirmed, null, true);
    }

    private void OnGiftUnitChosen(Ally a_GiftedAlly, int a_UnitSlotID)
    {
        // A slot id of -1 is skipped, so no gift is sent. Any other id is used as an index into
        // m_AvailableUnits and must be within its range.
        if(a_UnitSlotID != -1)
        {
            AvailableUnit giftUnit = m_AvailableUnits[a_UnitSlotID];

            // When a provider exists, the gift request is handed to it as a delegate, so it runs
            // whenever the provider invokes it rather than immediately.
            if (m_BaseUpdateProvider != null)
            {
                m_BaseUpdateProvider(delegate()
                {
                    TryGiftAlly(a_GiftedAlly, giftUnit);
                });
            }
            else
            {
                TryGiftAlly(a_GiftedAlly, giftUnit);
            }
        }
    }

    private void OnRemoveButtonClicked(Ally a_SelectedAlly)
    {    
        // The remove request is sent only if the player confirms; Cancel does nothing.
        ConfirmationPopup.ActivateWithTitle(m_RemoveAllyConfirmationTitleLabel, m_RemoveAllyConfirmationLabel, m_OkButton, m_CancelButton, () => TryRemoveAlly(a_SelectedAlly), null, true);
    }

    /// <summary>
    /// Validates one typed character against the current text, passing the local player's name
    /// along. It returns the character the validator gives back, and enables the find button only
    /// when the result is Valid.
    /// </summary>
    private char ValidateGunstormUsername(string currentText, char nextChar)
    {
        UICommon.EUsernameIncompatibility usernameIncompatibility;
        char result = UICommon.ValidateGunstormUsername(Player.Get().Name, currentText, nextChar, out usernameIncompatibility);
        UICommon.SetButtonEnabled(m_FindAllyButton, usernameIncompatibility == UICommon.EUsernameIncompatibility.Valid);
        return result;
    }

    private void DisableIfUserNameNotValid(string a_UserName)
    {
        // Uses the overload without the next character, which checks the whole submitted name.
        UICommon.EUsernameIncompatibility usernameIncompatibility = UICommon.ValidateGunstormUsername(Player.Get().Name, a_UserName);

        if (usernameIncompatibility != UICommon.EUsernameIncompatibility.Valid)
        {
            UICommon.SetButtonEnabled(m_FindAllyButton, false);
        }
    }

    private void OnFindAllyButtonClicked(GameObject a_Button)
    {
        // Validates the whole text again, since the button state may not match the current text.
        // An invalid name disables the button, and no search is sent.
        if (UICommon.ValidateGunstormUsername(Player.Get().Name, m_FindAllyInput.text) != UICommon.EUsernameIncompatibility.Valid)
        {
            UICommon.SetButtonEnabled(m_FindAllyButton, false);
            return;
        }

        TrySearchUser(m_FindAllyInput.text);
    }

    private void ResetFindAllyInput()
    {
        // Clears the input and disables the button; the button stays disabled until a valid name
        // is typed.
        m_FindAllyInput.text = String.Empty;
        UICommon.SetButtonEnabled(m_FindAllyButton, false);
    }

    private void OnInvitingAllySelected(Ally a_Ally)
    {        
        // The invite popup's first action declines and its second accepts, matching the order
        // TryDeclineAlly, TryAcceptAlly.
        m_AllyInvitePopUp.Activate(a_Ally, TryDeclineAlly, TryAcceptAlly);
    }

    private void OnRecommendedAllySelected(Ally a_Ally)
    {
        // Recommended allies can only be invited; there is no second action.
        m_AllyRecommendedPopUp.Activate(a_Ally, TryInviteAlly, null);
    }

    private void TryLoadAllies()
    {
        // Spin up a loading screen
        ShowWaitingScreen();

        // Player.UpdateAllies owns the ally list; this screen only reads Player.Get().Allies after
        // the reply.
        Player.Get().UpdateAllies(
            (List<ChallengeProgress> a_NewlyCompletedChallenges) =>
            {
                HideWaitingScreen();
                // The leaderboard is refreshed only if the allies tab is still ticked, since the
                // player may have switched tabs while waiting.
                if (m_MyAlliesTab != null && m_MyAlliesTab.isChecked)
                {
                    m_LeaderboardList.Refresh();
                }

                // Zero allies shows the no-allies message; otherwise the message is hidden.
                if(Player.Get().Allies.Count <= 0)
                {
                    ShowNoAlliesNodes(m_NoAlliesFoundMessage);
                }
                else
                {
                    HideNoAlliesNodes();
                }

                UpdateNumAlliesLabels();

                // Show new challenge completed popups
                Popups.ShowChallengeCompletePopups(a_NewlyCompletedChallenges, null, null);
            },
            () =>
            {
                // On failure the screen shows the no-allies message rather than an error popup.
                HideWaitingScreen();
                ShowNoAlliesNodes(m_NoAlliesFoundMessage);
                UpdateNumAlliesLabels();
            }
        );
    }

    private void TryLoadRecommended()
    {
        // Spin up a loading screen
        ShowWaitingScreen();

        // MaxValue blocks the refresh button and handler until this request completes or fails.
        m_NextRecommendedQueryAllowedTime = float.MaxValue;

        ServerAPI.Get().LoadRecommended(
            (List<Ally> a_Allies) =>
            {
                HideWaitingScreen();
                // Success and failure both start the cooldown from reply time. A failed query also
                // waits the full timeout before retrying, and the cache stays as
                // RetrieveRecommendedAllies left it, empty.
                m_NextRecommendedQueryAllowedTime = VGTime.realtimeSinceStartup + m_RecommendedQueryRefreshTimeout;
                // Clearing again here drops anything added to the shared list since the request
                // started, so the list holds exactly this reply.
                m_AllyRecommendedList.Clear();

                m_AllyRecommendedList.AddRange(a_Allies);
                // Avatars load asynchronously into each Ally object; the grid is refreshed now
                // without waiting for them.
                LoadAllyAvatars(m_AllyRecommendedList);

                RefreshRecommendedGrid();
            },
            () =>
            {
                m_NextRecommendedQueryAllowedTime = VGTime.realtimeSinceStartup + m_RecommendedQueryRefreshTimeout;
                HideWaitingScreen();
                RefreshRecommendedGrid();
            }
        );
    }

    private void TryLoadInvites()
    {
        // Spin up a loading screen
        ShowWaitingScreen();

        ServerAPI.Get().LoadInvites(
            (List<Ally> a_Allies) =>
            {
                HideWaitingScreen();
                // The cached list and the reply go to UpdateAllyList.Update instead of
                // clear-and-add like the recommended list.
                UpdateAllyList.Update(m_AllyInvitesList, a_Allies);
                LoadAllyAvatars(m_AllyInvitesList);

                // Is the invites UI grid visible?
                if(m_InvitesUIGrid != null && m_InvitesUIGrid.gameObject.activeInHierarchy)
                {
                    RefreshInvitesGrid();
                }
            },
            () =>
            {
                HideWaitingScreen();
            }
        );
    }

    private void TrySearchUser(string a_UserName)
    {
        // Spin up some loading screen
        ShowWaitingScreen();

        // A found user opens the found popup with invite as its only action; not found shows an OK
        // popup.
        ServerAPI.Get().SearchUser(a_UserName,
            (Ally a_Ally) =>
            {
                HideWaitingScreen();
                m_AllyFoundPopUp.Activate(a_Ally, TryInviteAlly, null);

                // The avatar is requested after the popup opens and is set on the same Ally object
                // once it arrives.
                LoadAllyAvatar(a_Ally);
            },
            () =>
            {
                HideWaitingScreen();
                this.OkPopup.ActivateWithTitle(m_UserNotFoundTitleLabel, m_UserNotFoundLabel, m_OkButton, null);
            }
        );
    }

    private void TryRemoveAlly(Ally a_Ally)
    {
        // Spin up some loading screen
        ShowWaitingScreen();

        Player.Get().RemoveAlly(a_Ally.UserID,
            () =>
            {
                HideWaitingScreen();
                // After a removal the allies tab shows the loading message and reloads the list
                // from the server.
                RefreshMyAllies();
            },
            () =>
            {
                HideWaitingScreen();
            }
        );
    }

    private void TryGiftAlly(Ally a_GiftAlly, AvailableUnit a_GiftedUnit)
    {
        // Spin up some loading screen
        ShowWaitingScreen();

        // Player.GiveUser carries the gift. Success reports the slot to m_UnitGiftedCallback
        // before showing the popup, and the completed-challenge popups wait until that popup's OK
        // is pressed.
        Player.Get().GiveUser(a_GiftAlly.UserID, a_GiftedUnit,
            (List<ChallengeProgress> a_NewlyCompletedChallenges) =>
            {
                m_UnitGiftedCallback(a_GiftedUnit.m_SlotID);
                HideWaitingScreen();
                this.OkPopup.ActivateWithTitle(m_GiftSentTitleLabel, m_GiftSentLabel, m_OkButton, delegate()
                {
                    Popups.ShowChallengeCompletePopups(a_NewlyCompletedChallenges, null, null);
                });
            },
            (ServerAPI.EErrorCode a_ErrorCode) =>
            {
                HideWaitingScreen();

                // Only the listed error codes produce a popup; any other code just hides the
                // waiting screen silently.
                switch(a_ErrorCode)
                {
                    case ServerAPI.EErrorCode.NoLongerAlly:
                    {
                        this.OkPopup.ActivateWithTitle(m_NoLongerAllyTitleLabel, m_NoLongerAllyLabel, m_OkButton, null);
                        break;
                    }

                    case ServerAPI.EErrorCode.GiftQueueIsFull:
                    {
                        this.OkPopup.ActivateWithTitle(m_GiftQueueFullTitleLabel, m_GiftQueueFullLabel, m_OkButton, null);
                        break;
                    }

                    case ServerAPI.EErrorCode.GiftQueueInUse:
                    {
                        this.OkPopup.ActivateWithTitle(m_GiftQueueInUseTitleLabel, m_GiftQueueInUseLabel, m_OkButton, null);
                        break;
                    }

                    case ServerAPI.EErrorCode.Error_RetryCanceled:
                    {
                        this.OkPopup.ActivateWithTitle(m_GiftNotSentTitleLabel, m_GiftNotSentLabel, m_OkButton, null);
                        break;
                    }

                    default:
                    {
                        break;
                    }
                }
            }
        );
    }

    private void TryInviteAlly(Ally a_Ally)
    {
        // Spin up some loading screen
        ShowWaitingScreen();

        ServerAPI.Get().InviteAlly(a_Ally.UserID,
            () =>
            {
                TrackAllyAnalyticsEvent("invite", a_Ally);
                
                // Clears the search box even when the invite came from the recommended tab.
                this.ResetFindAllyInput();

                HideWaitingScreen();
                this.OkPopup.ActivateWithTitle(m_InviteSentTitleLabel, m_InviteSentLabel, m_OkButton, null);

                // Remove from recommended list
                if (m_AllyRecommendedList.Remove(a_Ally))
                {
                    RefreshRecommendedGrid();
                }
            },
            (ServerAPI.EErrorCode a_ErrorCode) =>
            {
                HideWaitingScreen();

                switch(a_ErrorCode)
                {
                    // AlreadyAlly and AlreadyInvited are treated like a success for the cache: the
                    // ally is dropped from recommendations, so it isn't offered again.
                    case ServerAPI.EErrorCode.AlreadyAlly:
                    {
                        ResetFindAllyInput();

                        // Remove from recommended list
                        if (m_AllyRecommendedList.Remove(a_Ally))
                        {
                            RefreshRecommendedGrid();
                        }

                        this.OkPopup.ActivateWithTitle(m_InviteFailedTitleLabel, m_AlreadyAllyLabel, m_OkButton, null);
                        break;
                    }

                    case ServerAPI.EErrorCode.AlreadyInvited:
                    {
                        ResetFindAllyInput();

                        // Remove from recommended list
                        if (m_AllyRecommendedList.Remove(a_Ally))
                        {
                            RefreshRecommendedGrid();
                        }

                        this.OkPopup.ActivateWithTitle(m_AlreadyInvitedTitleLabel, m_AlreadyInvitedLabel, m_OkButton, null);
                        break;
                    }

                    case ServerAPI.EErrorCode.YourAllyListIsFull:
                    {
                        // The server says the list is full, so the count label is set to the slot
                        // total instead of the local ally count.
                        UpdateNumAlliesLabels(GameData.GameValues.NumAllySlots);
                        this.OkPopup.ActivateWithTitle(m_YourAllyListIsFullTitleLabel, m_YourAllyListIsFullLabel, m_OkButton, null);
                        break;
                    }

                    case ServerAPI.EErrorCode.Error_RetryCanceled:
                    {
                        this.OkPopup.ActivateWithTitle(m_InviteFailedTitleLabel, m_InviteFailedLabel, m_OkButton, null);
                        break;
                    }

                    default:
                    {
                        break;
                    }
                }
            }
        );
    }

    private void TryDeclineAlly(Ally a_Ally)
    {
        // Spin up some loading screen
        ShowWaitingScreen();

        ServerAPI.Get().DeclineAlly(a_Ally.UserID,
            () =>
            {
                TrackAllyAnalyticsEvent("decline", a_Ally);

                HideWaitingScreen();
                // The declined invite leaves the cache at once; the grid refresh also shows the
                // no-invites message if it was the last one.
                m_AllyInvitesList.Remove(a_Ally);
                RefreshInvitesGrid();
            },
            () =>
            {
                HideWaitingScreen();
            }
        );
    }

    private void TryAcceptAlly(Ally a_Ally)
    {
        // Spin up some loading screen
        ShowWaitingScreen();

        // Acceptance goes through Player.AcceptAlly rather than ServerAPI, so the player's ally
        // data is updated there.
        Player.Get().AcceptAlly(a_Ally,
            (List<ChallengeProgress> a_NewlyCompletedChallenges) =>
            {
                TrackAllyAnalyticsEvent("accept", a_Ally);
                HideWaitingScreen();
                UpdateNumAlliesLabels();

                // The popup callback runs when OK is pressed. If the list is now full, the screen
                // returns to the previous one before the challenge popups show.
                this.OkPopup.ActivateWithTitle(m_InviteAcceptedTitleLabel, m_InviteAcceptedLabel, m_OkButton,
                    delegate () 
                    { 
                        if(Player.Get().Allies.Count == GameData.GameValues.NumAllySlots)
                        {
                            OwnerMenu.GoToPreviousScreen();
                        }
                        Popups.ShowChallengeCompletePopups(a_NewlyCompletedChallenges, null, null); 
                    }
                );

                // These lines run immediately after the popup is shown, not after OK, so the grid
                // updates behind the popup.
                m_AllyInvitesList.Remove(a_Ally);
                RefreshInvitesGrid();
            },
            (ServerAPI.EErrorCode a_ErrorCode) =>
            {
                HideWaitingScreen();

                switch(a_ErrorCode)
                {
                    // For AlreadyAlly and InvalidInvite the invite is dropped, so the player isn't
                    // offered the same invite again; other errors keep it.
                    case ServerAPI.EErrorCode.AlreadyAlly:
                    {
                        m_AllyInvitesList.Remove(a_Ally); // No longer needed
                        this.OkPopup.ActivateWithTitle(m_AlreadyAllyTitleLabel, m_AlreadyAllyLabel, m_OkButton, null);
                        RefreshInvitesGrid();
                        break;
                    }

                    case ServerAPI.EErrorCode.InvalidInvite:
                    {
                        m_AllyInvitesList.Remove(a_Ally); // No longer needed
                        this.OkPopup.ActivateWithTitle(m_InvalidInviteTitleLabel, m_InvalidInviteLabel, m_OkButton, null);
                        RefreshInvitesGrid();
                        break;
                    }

                    case ServerAPI.EErrorCode.AllyListIsFull:
                    {
                        this.OkPopup.ActivateWithTitle(m_InvalidInviteTitleLabel, m_InvalidInviteLabel, m_OkButton, null);
                        break;
                    }

                    case ServerAPI.EErrorCode.YourAllyListIsFull:
                    {
                        UpdateNumAlliesLabels(GameData.GameValues.NumAllySlots);
                        this.OkPopup.ActivateWithTitle(m_YourAllyListIsFullTitleLabel, m_YourAllyListIsFullLabel, m_OkButton, null);
                        break;
                    }

                    case ServerAPI.EErrorCode.Error_RetryCanceled:
                    {
                        this.OkPopup.ActivateWithTitle(m_InviteAcceptFailedTitleLabel, m_InviteAcceptFailedLabel, m_OkButton, null);
                        break;
                    }

                    default:
                    {
                        break;
                    }
                }
            }
        );
    }

    private void LoadAllyAvatar(Ally a_Ally)
    {
        // The texture is written onto the Ally object, and every list holding that object sees it
        // on its next refresh. No error callback is passed.
        Ally currentAlly = a_Ally;
        ServerAPI.Get().GetUserAvatar
        (
            currentAlly.UserID, 
            delegate(Texture2D a_Avatar)
            {
                if(currentAlly != null)
                {
                    currentAlly.Avatar.Texture = a_Avatar;
                }
            },
            null
        );
    }

    private void LoadAllyAvatars(List<Ally> a_Allies)
    {
        // One avatar request per ally; an empty list sends none.
        foreach(Ally ally in a_Allies)
        {
            LoadAllyAvatar(ally);
        }       
    }

    private void ShowFindAllyNodes(bool a_State)
    {
        foreach(GameObject node in m_FindByJalsatoIDNodes)
        {
            node.SetActive(a_State);
        }
    }

    private void ShowMyAlliesNodes(bool a_State)
    {
        foreach(GameObject node in m_MyAlliesNodes)
        {
            node.SetActive(a_State);
        }
    }

    private void ShowInvitesNodes(bool a_State)
    {
        foreach(GameObject node in m_InvitesNodes)
        {
            node.SetActive(a_State);
        }
    }

    private void ShowRecommendedNodes(bool a_State)
    {
        foreach(GameObject node in m_RecommendedNodes)
        {
            node.SetActive(a_State);
        }
    }

    /// <summary>
    /// All objects are activated, and the label is updated only if assigned. a_Message is a
    /// localisation key, so the same label serves loading, empty and no-invites states.
    /// </summary>
    private void ShowNoAlliesNodes(string a_Message)
    {
        foreach(GameObject node in m_NoAlliesObjects)
        {
            node.SetActive(true);
        }

        if(m_NoAlliesMessageLabel != null)
        {
            m_NoAlliesMessageLabel.gameObject.SetActive(true);
            m_NoAlliesMessageLabel.localize.key = a_Message;
        }
    }

    private void HideNoAlliesNodes()
    {
        foreach(GameObject node in m_NoAlliesObjects)
        {
            node.SetActive(false);
        }

        if(m_NoAlliesMessageLabel != null)
        {
            m_NoAlliesMessageLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Refreshes the grid from the static invites list, then picks the empty message or hides it by
    /// the list's count.
    /// </summary>
    private void RefreshInvitesGrid()
    {
        m_InvitesUIGrid.Refresh(AcceptLabel);

        if(m_AllyInvitesList.Count <= 0)
        {
            ShowNoAlliesNodes(m_NoInvitesMessage);
        }
        else
        {
            HideNoAlliesNodes();
        }
    }

    private void RefreshRecommendedGrid()
    {
        m_RecommendedUIGrid.Refresh(InviteLabel);
        
        // Empty here means either the reply was empty or every entry was invited or removed.
        if(m_AllyRecommendedList.Count <= 0)
        {
            ShowNoAlliesNodes(m_NoRecommendedAlliesFoundMessage);
        }
        else
        {
            HideNoAlliesNodes();
        }
    }

    /// <summary>
    /// Uses the player's ally list as the count; the overload below lets error paths force a
    /// different number.
    /// </summary>
    private void UpdateNumAlliesLabels()
    {
        UpdateNumAlliesLabels(Player.Get().Allies.Count);
    }

    private void UpdateNumAlliesLabels(int a_NumAllies)
    {
        if(m_NumAlliesLabel != null)
        {
            // Fills the label's placeholders; for example with 7 allies the NumAllies placeholder
            // becomes "7". The slot count always comes from GameData, regardless of the argument.
            m_NumAlliesLabel.localize.ReplacekeyWithString("Replace_NumAllies", a_NumAllies.ToString());
            m_NumAlliesLabel.localize.ReplacekeyWithString("Replace_NumAllySlots", GameData.GameValues.NumAllySlots.ToString());
        }
    }

    public override void BackPressed()
    {
        // Resetting to None makes the next OnShown rebuild the screen instead of returning early.
        m_CurrentTab = AllyTab.None;
     
        OwnerMenu.GoToPreviousScreen();
    }

    /// <summary>
    /// Both wrappers go to PopupManager's waiting screen; every request starts it and each of its
    /// callbacks hides it.
    /// </summary>
    private void ShowWaitingScreen()
    {
        PopupManager.Get().ShowWaitingScreen();
    }

    private void HideWaitingScreen()
    {
        PopupManager.Get().HideWaitingScreen();
    }

    /// <summary>
    /// Sends an "om_social" event with the ally's id, rank and assisting unit stats.
    /// a_Ally.AssistingUnit must not be null, because its fields are read without a check.
    /// </summary>
    private void TrackAllyAnalyticsEvent(string a_EventName, Ally a_Ally)
    {  
        AnalyticsManager.Get().Track("om_social", new Dictionary<string, string> 
        { 
            { "type", "ally"}, 
            { "subtype",    a_EventName }, 
            { "recipient",  a_Ally.UserID }, 
            { "recipient_rank",  a_Ally.Rank.ToString() }, 
            { "recipient_captain_level" , a_Ally.AssistingUnit.Level.ToString()},
            { "recipient_captain_attack" , a_Ally.AssistingUnit.UIAttackValue.ToString()},
            { "recipient_captain_defense" , a_Ally.AssistingUnit.UIDefenseValue.ToString()}
        });
    }
}
