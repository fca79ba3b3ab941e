/*
 * Runs the player's own base screen. Awake wires input and HUD callbacks, and Start loads the base
 * and sets up the sub-screens. From then on, touches, drags, pinches and swipes become district
 * selection, structure selection and structure dragging. Edits for moves, builds, upgrades, unit
 * swaps and steel collection go into a working PlayerData copy and a Revisionable credits clone.
 * They reach Player either lazily (BaseChanged, at most once per 30 seconds, or on pause) or at
 * once through the required-update paths behind a waiting screen, whose results drive a shared
 * rank-up sequence on a manually controlled info bar. Mode switches between HQ editor and base
 * editor run camera animations and tweens, and FinaliseBaseEditorMode commits the new mode when
 * they end.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;



public class BaseEditor : MonoBehaviour, IPlayerInfoBarController
{
    /// <summary>
    /// Static, so it lasts across loads of this scene. Together with the defense-results and
    /// offline-challenge flags, it makes each of those popups appear at most once until ResetState
    /// clears all three.
    /// </summary>
    private static bool s_HasAdvertisementBeenShown = false;
    /// <summary>
    /// Clears all three once-per-session popup flags, so the next Start can show the advertisement,
    /// defense results and offline challenge completions again.
    /// </summary>
    public static void ResetState()
    {
      s_HasAdvertisementBeenShown = false;
      s_HasDefenseResultsPopupBeenShown = false;
      s_HasOfflineChallengeCompletionBeenShown = false;
    }

    /// <summary>
    /// Reference to the base editor menu.
    /// </summary>
    [SerializeField]
    private BaseEditorMenu m_BaseEditorMenu = null;

    /// <summary>
    /// Instantiated once for every district that has no DistrictData yet (see
    /// SetupLockedDistricts).
    /// </summary>
    [SerializeField]
    private DistrictUnlocker m_DistrictLockedPrefab = null;

    [SerializeField]
    private BaseEditorCameraController m_CameraController = null;
    [SerializeField]
    private DistrictUnlockingSequenceManager m_DistrictUnlockingManager = null;
    /// <summary>
    /// Indexed by the new headquarters level minus one in UpgradeHeadquarters, so level 1 uses
    /// element 0 and the array needs one entry per reachable level.
    /// </summary>
    [SerializeField]
    private GameObject[] m_HeadQuarterUpgradingPrefabs = null;

    [SerializeField]
    private AnimationClip m_HQToBaseCamera = null;
    [SerializeField]
    private AnimationClip m_BaseToHQCamera = null;

    /// <summary>
    /// Applied directly only on the very first switch into HQ mode, where there is no animation to
    /// play.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private TranslationRotation m_CameraHQOverviewInitialTransform = null;
    /// <summary>
    /// Its Position is the tween target when leaving the base editor for the HQ, and its Rotation
    /// becomes the camera's default rotation after entering the base editor.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private TranslationRotation m_CameraBaseOverviewInitialTransform = null;

    /// <summary>
    /// Seconds into the HQ upgrade animation at which PlayerBase swaps in the new headquarters
    /// model.
    /// </summary>
    [SerializeField]
    private float m_HeadQuarterModelSwapTime = 1.4f;

    /// <summary>
    /// Duration of the rank bar fill when an action gives XP but no rank-up.
    /// </summary>
    [SerializeField]
    private float m_RankbarAnimationTime = 1f;

    [SerializeField]
    private string m_MenuMusicName = null;

    [SerializeField]
    private string m_BaseEditorToHQAudioName = null;
    [SerializeField]
    private string m_HQToBaseEditorAudioName = null;
    [SerializeField]
    private string m_SelectStructureAudioName = null;
    [SerializeField]
    private string m_DeselectStructureAudioName = null;
    [SerializeField]
    private string m_ShowBuildGridAudioName = null;
    [SerializeField]
    private string m_PlaceStructureValidAudioName = null;
    [SerializeField]
    private string m_PlaceStructureInvalidAudioName = null;

    /// <summary>
    /// Minimum realtime seconds between non-critical base updates; TryUpdateBase only sends one
    /// when more than this has passed since the last update of any kind.
    /// </summary>
    const float m_MinTimeBetweenPeriodicUpdates = 30.0f;
    const float m_AddStructureMaxCameraDistrictDistanceSqr = 60.0f * 60.0f;
    /// <summary>
    /// Capacity handed to the AverageVectorTracker that records drag deltas for pan momentum.
    /// </summary>
    const uint m_SampleCount = 120;
    /// <summary>
    /// Window, in seconds, that OnWorldTouchFinished looks back over to decide whether the drag was
    /// still moving when the touch ended.
    /// </summary>
    const float m_MomentumMeasurePeriod = 0.25f;

    /// <summary>
    /// Raised once a mode switch has fully finished, after any camera tween. The tutorial
    /// subscribes to it for just one switch.
    /// </summary>
    public event Action OnSwitchedMode;
    /// <summary>
    /// Passed as the completion callback of the tutorial camera tweens in TutorialFocusDistrict01.
    /// </summary>
    public event Action OnTutorialTweenDone = null;
    /// <summary>
    /// Raised once the unlock animations have played and the server query has returned, just before
    /// the new district is added to m_PlayerData.
    /// </summary>
    public event Action OnDistrictUnlockDone = null;
    /// <summary>
    /// Raised at the end of every rank-up or rank bar sequence, from DisplayRankUpAndEndSequence.
    /// </summary>
    public event Action OnUnlockPopupClosed = null;
    /// <summary>
    /// Raised after a built or upgraded structure has been selected once its sequence ends.
    /// </summary>
    public event Action OnStructureBuild;

    private PlayerBase m_PlayerBase = null;

    /// <summary>
    /// Working copy of the player's data, built from Player's data in Start. Local edits go here
    /// first and are then sent to the server by the update methods.
    /// </summary>
    private PlayerData m_PlayerData;
    /// <summary>
    /// Revisioned clone of the player's credits. Local spends and collections call SubmitValue,
    /// OnPlayerInfoChanged syncs it to the latest revision, and a player reset replaces it.
    /// </summary>
    private Revisionable<int> m_Credits;

    private BaseEditorHudScreen m_HUD = null;
    private InputManager m_InputManager;

    private Structure m_SelectedStructure = null;
    /// <summary>
    /// Ground-hit point minus structure position at drag start. It is subtracted on each update so
    /// the structure keeps its offset under the finger instead of jumping to it.
    /// </summary>
    private Vector3 m_MoveStructureOffset;
    private bool m_MovingStructure = false;
    /// <summary>
    /// True while a drag that began on a valid cell has not yet left that cell. The first real move
    /// lifts the structure out of the district and clears this flag.
    /// </summary>
    private bool m_IsMovingFromOriginalValidLocation = false;
    /// <summary>
    /// Grid cell the structure was on when a drag began from a valid spot. Structures left invalid
    /// are moved back here.
    /// </summary>
    private IntVector2 m_MovedStructureOriginalLocation;

    /// <summary>
    /// Last touch position in screen pixels, stored as a Vector3 so drag deltas can be pushed into
    /// the tracker.
    /// </summary>
    private Vector3 m_PrevPosition;
    private AverageVectorTracker m_AverageVectorTracker = null;

    /// <summary>
    /// District selected when the current world touch began. Swipes step from this ID, and the
    /// camera controller gets it so the district does not change mid-swipe.
    /// </summary>
    private int m_DistrictIDAtTouchStart = 0;
    /// <summary>
    /// -1 means no district. This makes the first SelectDistrict always run and skips the hide step
    /// for an invalid previous ID.
    /// </summary>
    private int m_SelectedDistrictID;

    /// <summary>
    /// Set by BaseChanged and cleared whenever any update is sent. Update keeps retrying while it
    /// is set.
    /// </summary>
    private bool m_OutstandingChanges = false;
    /// <summary>
    /// Starts at minus the interval, so the timer check in TryUpdateBase passes as soon as any
    /// realtime has elapsed since startup.
    /// </summary>
    private float m_LastPeriodicUpdateTime = -m_MinTimeBetweenPeriodicUpdates;
    /// <summary>
    /// True while a non-critical update is in flight. It blocks further non-critical updates and
    /// tells WaitForBaseUpdate to defer its receiver.
    /// </summary>
    private bool m_WaitingForQueryResponse = false;
    /// <summary>
    /// Receiver parked by WaitForBaseUpdate when its own query completed synchronously while a
    /// non-critical query was still pending. OnWaitForBaseUpdateDone calls it with null and clears
    /// it.
    /// </summary>
    private Action<List<ChallengeProgress>> m_WaitingForBaseUpdateReceiver = null;

    /// <summary>
    /// Mode requested by the latest SwitchToMode. It is set at once, while m_BaseEditorMode only
    /// catches up in FinaliseBaseEditorMode after the camera work.
    /// </summary>
    private BaseEditorHudScreen.EBaseMode m_BaseEditorTargetMode;
    private BaseEditorHudScreen.EBaseMode m_BaseEditorMode;

    private SwipeTracker m_SwipeTracker = null;
    /// <summary>
    /// True while FinaliseBaseEditorMode tweens the camera to district 1. A SwitchToMode issued in
    /// that window does not disable input again.
    /// </summary>
    private bool m_FinaliseTweeningToDistrict = false;

    private Camera m_WorldCam;
    /// <summary>
    /// The camera's culling mask as it was after loading. OnShowScreen zeroes the mask under
    /// full-screen screens and restores it from this value.
    /// </summary>
    private int m_WorldCamCullingMask;
    /// <summary>
    /// Funnel for paying for a destructible with hard currency. It is reused across retries until
    /// it completes, and ClearSelectedStructure drops it.
    /// </summary>
    private AnalyticsPurchaseFunnel m_DestructiblePurchaseFunnel;

    /// <summary>
    /// Looked up from PopupManager on every access rather than cached.
    /// </summary>
    private SpendHCPopup SpendHCPopup
    {
      get { return PopupManager.Get().ConfirmSpendHCPopup; }
    }

    private BuyHCPopup BuyHCPopup
    {
      get { return PopupManager.Get().BuyHCPopup; }
    }

    public PlayerData PlayerData
    {
      get { return m_PlayerData; }
    }

    public delegate void BaseUpdateProvider(Action a_Receiver);

    #region unity

    /// <summary>
    /// Hooks every InputManager event and HUD button to this component. The HUD is fetched here,
    /// before Start, so the screens configured in Start can rely on it. Pinch is enabled here, and
    /// only the tutorial turns it off.
    /// </summary>
    private void Awake()
    {
        InputManager inputManager = GetComponent<InputManager>();
        inputManager.EnablePinch = true;
        inputManager.UnitTouched += OnStructureTouched;
        inputManager.UnitHeld += OnStructureHeld;
        inputManager.UnitTouchFinished += OnStructureTouchFinished;
        inputManager.UnitTapped += OnStructureTapped;
        inputManager.GroundTapped += OnGroundTapped;
        inputManager.WorldTouched += OnWorldTouched;
        inputManager.WorldTouchUpdate += OnDragOnWorld;
        inputManager.WorldTouchFinished += OnWorldTouchFinished;
        inputManager.GUITouched += OnGUITouched;
        inputManager.GUITouchFinished += OnGUITouchFinished;
        inputManager.PinchStart += OnPinchStart;
        inputManager.PinchUpdate += OnPinchUpdate;
        inputManager.PinchFinished += OnPinchFinished;
        inputManager.BackPressed += OnBackPressed;
        m_InputManager = inputManager;

        m_HUD = m_BaseEditorMenu.GetScreen<BaseEditorHudScreen>();
        // Screens and HUD get WaitForBaseUpdate so they can flush pending local edits to the
        // server before doing work of their own.
        m_HUD.SetBaseUpdateProvider(WaitForBaseUpdate);
        m_HUD.AddSetUnitEvent(OnSetUnitButtonClicked);
        m_HUD.AddRemoveUnitEvent(OnRemoveUnitButtonClicked);
        m_HUD.AddEvolveUnitEvent(OnEvolveUnitButtonClicked);
        m_HUD.AddFuseUnitEvent(OnFuseUnitButtonClicked);
        m_HUD.AddUpgradeStructureEvent(UpgradeSelectedButtonClicked);

        m_HUD.AddStructureButtonListener.onClick = AddStructureButtonClicked;
        m_HUD.DestroyDestructibleButtonListener.onClick = DestroyDestructibleClicked;
        m_HUD.CollectButtonListener.onClick = CollectButtonClicked;
        m_HUD.AttackButtonListener.onClick = OnAttackButtonClicked;
        m_HUD.GoToBaseButtonListener.onClick = OnGotoBaseButtonListener;
        m_HUD.ManageButtonListener.onClick = OnManageButtonClicked;
        m_HUD.ShopButtonListener.onClick = OnShopButtonClicked;
        m_HUD.HQButtonListener.onClick = OnHQButtonClicked;
        m_HUD.NewsButtonListener.onClick = OnNewsButtonClicked;
        m_HUD.ChallengesButtonListener.onClick = OnChallengesButtonClicked;


        // The tracker and swipe tracker must exist before any touch arrives, which is why they are
        // created here and not in Start.
        m_AverageVectorTracker = new AverageVectorTracker(m_SampleCount);
        m_SwipeTracker = new SwipeTracker();

        m_SelectedDistrictID = -1;

        // Called last, once the HUD callbacks are in place.
        m_BaseEditorMenu.Init(this);
    }

    /// <summary>
    /// Coroutine setup. It shows the HUD, copies player data, configures the sub-screens and enters
    /// HQ mode without animation, then waits for the base to load. Everything after the
    /// LoadPlayerBase yield relies on districts and structures existing: locked districts, silo
    /// context UI, district selection and the popup chain.
    /// </summary>
    private IEnumerator Start()
    {
        m_BaseEditorMenu.GoToScreen(m_HUD);

        m_PlayerBase = PlayerBase.GetPlayerBase();

        m_PlayerData = new PlayerData(Player.Get().Data);
        m_Credits = Player.Get().GetCreditsClone();

        // The manual bar wraps the real info bar and is used whenever auto-sync is switched off
        // during spend and rank-up sequences.
        m_ManualPlayerInfoBar = new ManualPlayerInfoBar(m_BaseEditorMenu.PlayerInfoBar);

        MissionScreen missionScreen = m_BaseEditorMenu.GetScreen<MissionScreen>();
        // The mission, event, shop and allies screens all share m_PlayerData's unit list, so
        // changes they make are visible here.
        missionScreen.Initialise(m_PlayerData.m_AvailableUnits, OnUnitChosen, WaitForBaseUpdate);

        EventBriefingScreen eventScreen = m_BaseEditorMenu.GetScreen<EventBriefingScreen>();
        eventScreen.Initialise(m_PlayerData.m_AvailableUnits, OnUnitChosen, WaitForBaseUpdate);

        ShopScreen shopScreen = m_BaseEditorMenu.GetScreen<ShopScreen>();
        shopScreen.Initialise(m_PlayerData.m_AvailableUnits, WaitForBaseUpdate, SellUnit);

        ManagePlayerScreen managePlayerScreen = m_BaseEditorMenu.GetScreen<ManagePlayerScreen>();
        managePlayerScreen.Initialise(WaitForBaseUpdate);

        AlliesScreen alliesScreen = m_BaseEditorMenu.GetScreen<AlliesScreen>();
        alliesScreen.Initialise(m_PlayerData.m_AvailableUnits, OnUnitGifted, WaitForBaseUpdate);

        ChallengesScreen challengesScreen = m_BaseEditorMenu.GetScreen<ChallengesScreen>();
        challengesScreen.Initialise(WaitForBaseUpdate, this);

        // initial config for switch to the mode
        SwitchToMode(BaseEditorHudScreen.EBaseMode.HQEditor, true);

        // true snaps the credit display to its value instead of animating it on first show.
        RefreshPlayerInfoBar(true);

        // Removed again in OnDestroy, because Player outlives this scene.
        Player.Get().PlayerUnitsChanged += new System.Action(OnPlayerUnitsChanged);
        Player.Get().PlayerInfoChanged += new System.Action(OnPlayerInfoChanged);
        Player.Get().PlayerReset += new System.Action(OnPlayerReset);

        m_CameraController.SetPlayerBase(m_PlayerBase);
        // Blocks the rest of Start until the base has loaded in editor mode.
        yield return m_PlayerBase.LoadPlayerBase(m_PlayerData, PlayerBase.EUsage.EditorMode);

        AudioController.PlayMusic(m_MenuMusicName);

        // Unlockers are created only now, after loading, because they reference loaded District
        // objects. District 0 is then selected.
        SetupLockedDistricts();
        SelectDistrict(0);
        // initial ground touch so we don't swipe on it.
        m_DistrictIDAtTouchStart = 0;

        InitSiloContextUI();

        // The mask is captured after loading so that OnShowScreen restores the right value.
        m_WorldCam = Camera.main;
        m_WorldCamCullingMask = m_WorldCam.cullingMask;
        m_BaseEditorMenu.OnShowScreen += OnShowScreen;

        PauseManager.Unpause();

        LoadLevelUtil.FinishedLoading();
        AnalyticsManager.Get().TrackLoad(AnalyticsManager.ELoadStep.Load_Complete);

        // During the menus tutorial all three once-per-session flags are set to true, so none of
        // those popups interrupt it.
        if(!TutorialUtils.IsTutorialCompleted())
        {
          // pre fill the session data so that we don't show any popups
          s_HasAdvertisementBeenShown = true;
          s_HasDefenseResultsPopupBeenShown = true;
          s_HasOfflineChallengeCompletionBeenShown = true;

          // start camera tut
          MenusTutorial tutorialAsset = (MenusTutorial)Resources.Load("Tutorial/MenusTutorial", typeof(MenusTutorial));
          // The instantiated tutorial drives this editor through the Tutorial* endpoints at the
          // end of this class.
          MenusTutorial tutorialObject = (MenusTutorial)Instantiate(tutorialAsset);
          tutorialObject.StartTutorial(this, m_BaseEditorMenu);
        }
        else
        {
          // check if we should process any outstanding purchases - typically from fb-gifts
          if (Player.Get().HasOutstandingPurchases())
          {
            // Outstanding purchases are handled first. Then the popup chain runs in a fixed order:
            // advertisement, then defense results, then offline challenge completions.
            UICommon.ProcessOutstandingPurchases(() => {
              ShowAdvertisementsOnce(ShowDefenseResultsOnce);
            });
          }
          else
          {
            ShowAdvertisementsOnce(ShowDefenseResultsOnce);
          }
        }

        Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> steelCollectionData = m_PlayerData.GetUnprocessedSteelCollections();

        foreach (KeyValuePair<SteelGeneratorID, List<SteelGenerator.SteelCollection>> pair in steelCollectionData)
        {
        }
    }
    /// <summary>
    /// Hides the whole world camera (culling mask 0) while a full-screen screen covers it, and
    /// restores the saved mask for other screens. Each branch writes the mask only when it actually
    /// has to change.
    /// </summary>
    private void OnShowScreen(ScreenBase a_Screen)
    {
      if (a_Screen.IsFullScreen)
      {
        if (m_WorldCam != null && m_WorldCam.cullingMask != 0)
            m_WorldCam.cullingMask = 0;
      }
      else
      {
        if (m_WorldCam != null && m_WorldCam.cullingMask == 0)
            m_WorldCam.cullingMask = m_WorldCamCullingMask;
      }
    }
    /// <summary>
    /// Attaches every loaded silo's static context UI to the HUD panel. It has to run after
    /// LoadPlayerBase, and OnStructureBuildOrUpgradeCompleted does the same for silos built later.
    /// </summary>
    private void InitSiloContextUI() 
    {
      foreach (District d in m_PlayerBase.Districts)
      {
        foreach (Structure s in d.Structures)
        {
          if (s.Definition.m_StructureType == GameData.EStructureType.Silo)
          {
            StructureSilo silo = (StructureSilo)s;
            silo.InitStaticContextUI(m_HUD.ContextUIPanel);
          }
        }
      }
    }

    /// <summary>
    /// Uses TryGetInstance so that teardown does nothing when no Player exists.
    /// </summary>
    private void OnDestroy()
    {
        Player player;
        if(Player.TryGetInstance(out player))
        {
            player.PlayerUnitsChanged -= OnPlayerUnitsChanged;
            player.PlayerInfoChanged -= OnPlayerInfoChanged;
            player.PlayerReset -= OnPlayerReset;
        }
    }

    /// <summary>
    /// A player reset invalidates the old revision chain, so a fresh clone replaces it.
    /// </summary>
    private void  OnPlayerReset()
    {
      m_Credits = Player.Get().GetCreditsClone();
    }

    /// <summary>
    /// Pulls coins and credits from Player into the working copy and advances the credit revision.
    /// The info bar only refreshes if auto-sync is on.
    /// </summary>
    private void OnPlayerInfoChanged()
    {
      m_PlayerData.m_Coins = Player.Get().Coins;
      m_PlayerData.m_Credits = Player.Get().Data.m_Credits;
      TestCreditValueInSync();
      m_Credits.SyncToLatestRevision();
      RefreshPlayerInfoBar(false);
    }

    private void TestCreditValueInSync()
    {
    }

    private void OnPlayerUnitsChanged()
    {
      //All changes to units are via the server.  We should never get this event
      //unless we log out & back in again in the same session.
      //Also, it causes a problem because we change Player's unit lists when the server responds, and then do a playerdata.merge.
      //Yet there's no way to return the units to the server if they have been modified since the last time they were
      //got from the server.
      m_PlayerData.CopyUnits(Player.Get().AvailableUnits);
    }

    #endregion unity

    #region Update loop
    /// <summary>
    /// Keeps retrying pending changes every frame. TryUpdateBase decides whether the timing allows
    /// an update now.
    /// </summary>
    private void Update()
    {
      if (m_OutstandingChanges)
      {
        TryUpdateBase();
      }
    }

    /// <summary>
    /// Sets the flag before showing anything, so the advert is offered at most once per session.
    /// a_Finished always runs: after the advert when there is one, otherwise straight away.
    /// </summary>
    private void ShowAdvertisementsOnce(Action a_Finished)
    {
      if (!s_HasAdvertisementBeenShown)
      {
        s_HasAdvertisementBeenShown = true;

        AdvertisementPopup advert = PopupManager.Get().AdvertisementPopUp;
        if (advert.HasAdvertisementsToShow())
        {
          advert.Activate(a_Finished);
        }
        else
        {
          Utils.SafeCall(a_Finished);
        }
      }
      else
      {
        Utils.SafeCall(a_Finished);
      }
    }

    private static bool s_HasDefenseResultsPopupBeenShown = false;

    /// <summary>
    /// Shows the defense results popup only on the first call and only if there were recent
    /// battles. For example, 0 wins and 0 losses skip it. Every path continues to the offline
    /// challenge step.
    /// </summary>
    public void ShowDefenseResultsOnce()
    {
      if(!s_HasDefenseResultsPopupBeenShown)
      {
        s_HasDefenseResultsPopupBeenShown = true;
        Player player = Player.Get();
        if(player.Data.m_RecentWins + player.Data.m_RecentLosses > 0)
        {
          PopupManager.Get().DefenseResultsPopup.Activate(ShowOfflineChallengeCompletionOnce);
        }
        else
        {
          ShowOfflineChallengeCompletionOnce();
        }
      }
      else
      {
        ShowOfflineChallengeCompletionOnce();
      }
    }

    private static bool s_HasOfflineChallengeCompletionBeenShown = false;

    /// <summary>
    /// Only the first call collects completed offline-capable challenges from the daily, weekly and
    /// all-time tables. Later calls pass null, so only challenges Player already has pending are
    /// shown.
    /// </summary>
    public void ShowOfflineChallengeCompletionOnce()
    {
      List<ChallengeProgress> offlineChallengesCompleted = null;
      if(!s_HasOfflineChallengeCompletionBeenShown)
      {
        s_HasOfflineChallengeCompletionBeenShown = true;
        ChallengeProgressTable progresses = Player.Get().Challenges;
        GameData.EChallengeType[] typesThatCanBeCompletedOffline= GameData.ChallengeTypesThatCanBeCompletedOffline;
        offlineChallengesCompleted = new List<ChallengeProgress>();
        AddOfflineCompletedChallenges(offlineChallengesCompleted, typesThatCanBeCompletedOffline, progresses.m_Daily);
        AddOfflineCompletedChallenges(offlineChallengesCompleted, typesThatCanBeCompletedOffline, progresses.m_Weekly);
        AddOfflineCompletedChallenges(offlineChallengesCompleted, typesThatCanBeCompletedOffline, progresses.m_AllTime);
      }
      //Ideally we would pass in offlineChallengesCompleted here and the player
      //would have NO pending newly completed challenges, but there could always be
      //some that haven't been shown for some reason.
      Player.Get().AddPendingNewlyCompletedChallenges(offlineChallengesCompleted);

      //Player will show the new challenges, if there are any.
      Player.Get().ShowAndClearPendingNewlyCompletedChallenges(null, null);
    }

    /// <summary>
    /// Appends each challenge that is Completed and whose type is in the offline list. Order
    /// follows the input array.
    /// </summary>
    private void AddOfflineCompletedChallenges(List<ChallengeProgress> a_CompletedChallenges, GameData.EChallengeType[] a_TypesThatCanBeCompletedOffline, ChallengeProgress[] a_Challenges)
    {
      foreach(ChallengeProgress challenge in a_Challenges)
      {
        if(challenge.Status == EChallengeStatus.Completed && Array.IndexOf(a_TypesThatCanBeCompletedOffline, challenge.m_Definition.m_Type) >= 0)
        {
          a_CompletedChallenges.Add(challenge);
        }
      }
    }

    /// <summary>
    /// Runs after the camera controller has moved this frame. A selected structure dragged into
    /// another district makes that district the selection and re-centres on it. Otherwise the
    /// controller's reported district wins, and the selection is dropped before switching.
    /// </summary>
    private void LateUpdate()
    {
        //Don't change district while user is swiping away.
        int controllerDistrictID;
        m_CameraController.ControllerLateUpdate(m_DistrictIDAtTouchStart, m_SelectedDistrictID,out controllerDistrictID);
        //If we're moving a structure, the camera may automatically move to a different district.
        if(m_SelectedStructure != null && m_SelectedStructure.DistrictID != m_SelectedDistrictID)
        {
          SelectDistrict(m_SelectedStructure.DistrictID);
          m_CameraController.TweenToLookAt(m_PlayerBase.Districts[m_SelectedDistrictID].DistrictCenter, true);
        }
        //Only change districts when the world has been steady for a frame, because we don't want to interrupt
        //the camera whilst it is focussing.
        else if (controllerDistrictID != m_SelectedDistrictID)
        {
            DeselectStructure();
            SelectDistrict(controllerDistrictID);
        }
    }
    #endregion Update loop

    #region player bar control and info
    /// <summary>
    /// false hands the info bar to m_ManualPlayerInfoBar, so RefreshPlayerInfoBar stops overwriting
    /// the spend and rank animations.
    /// </summary>
    public void AllowPlayerInfoAutoSync(bool a_AutoSync)
    {
        m_ManualPlayerInfoBarControl = !a_AutoSync;
    }

    /// <summary>
    /// Writes live Player values, but coins come from the working copy. It does nothing while the
    /// manual bar is in control.
    /// </summary>
    private void RefreshPlayerInfoBar(bool a_SnapCredits)
    {
        if (!m_ManualPlayerInfoBarControl)
        {
            Player player = Player.Get();
            m_BaseEditorMenu.PlayerInfoBar.SetValues(player.Name, player.Rank, player.Credits, m_PlayerData.m_Coins, player.Trophies, player.ProgressToNextRank, a_SnapCredits);
        }
    }

    /// <summary>
    /// Previews a cost on the manual bar only. CalculatePaymentCurrency splits a_Cost between
    /// credits and coins, and both amounts are deducted from the displayed values. The real data
    /// changes later, when the animation ends.
    /// </summary>
    private void ShowCostSpending(int a_Cost)
    {
        int creditToSpend, coinsToSpend;
        int playerCoinsApplied;

        int playerCredits = Player.Get().Credits;
        int playerCoins = m_PlayerData.m_Coins;
        CurrencyHelpers.CalculatePaymentCurrency(playerCredits, playerCoins, a_Cost, out creditToSpend, out coinsToSpend, out playerCoinsApplied);

        m_ManualPlayerInfoBar.Credits -= creditToSpend;
        m_ManualPlayerInfoBar.Coins -= coinsToSpend;
        m_ManualPlayerInfoBar.Update(false);
    }
    #endregion player bar control

    #region base editor mode selection
    /// <summary>
    /// Starts a switch to a_Mode. It records the target, clears selection, resets to district 0,
    /// retitles and hides the HUD. It then either sets the HQ camera instantly (first load) or
    /// animates, with FinaliseBaseEditorMode committing the mode at the end.
    /// </summary>
    private void SwitchToMode(BaseEditorHudScreen.EBaseMode a_Mode, bool a_InitialBaseEditorLoad)
    {
        // Ignored if the mode is already current or already being switched to, so repeated button
        // presses do not restart the animation.
        if (m_BaseEditorTargetMode != a_Mode && m_BaseEditorMode != a_Mode)
        {
            // Input stays off for the whole transition. On the initial load it is left as it is,
            // and FinaliseBaseEditorMode does not re-enable it either.
            if (!a_InitialBaseEditorLoad && !m_FinaliseTweeningToDistrict)
            {
                m_InputManager.SetEnabled(false);
            }

            // The first switch is detected by m_BaseEditorMode still equalling Invalid. That
            // switch skips HideHUD and the camera animation.
            bool firstTime = m_BaseEditorMode == BaseEditorHudScreen.EBaseMode.Invalid;
            m_BaseEditorTargetMode = a_Mode;

            if(!firstTime)
            {
              m_HUD.HideHUD(a_Mode);
            }

            DeselectStructure();

            // Both the selected district and the swipe origin reset to 0, so no swipe can run from
            // a stale district during the animation.
            SelectDistrict(0);
            m_DistrictIDAtTouchStart = 0;

            UpdateHudTitle(a_Mode);

            if (a_Mode == BaseEditorHudScreen.EBaseMode.HQEditor)
            {
                // No previous camera pose exists on the first load, so the HQ overview pose is
                // applied directly and camera input stays off.
                if (firstTime)
                {
                    m_CameraController.IsCameraInputEnabled = false;
                    m_CameraController.SetTranslationRotation(m_CameraHQOverviewInitialTransform);
                    FinaliseBaseEditorMode(a_InitialBaseEditorLoad);
                }
                else
                {
                    // LERP out
                    m_CameraController.TweenTo(m_CameraBaseOverviewInitialTransform.Position, () =>
                    {
                        // Runs once the tween to the base overview position is done. Camera input
                        // is locked and the base-to-HQ clip plays, then the switch is finalised.
                        m_CameraController.IsCameraInputEnabled = false;
                        AudioController.Play(m_BaseEditorToHQAudioName);
                        AnimateCamera(m_BaseToHQCamera, FinaliseBaseEditorMode);
                    });
                }
            }
            else if (a_Mode == BaseEditorHudScreen.EBaseMode.BaseEditor)
            {
                // Entering the base editor plays the HQ-to-base clip first. After it, free camera
                // input is restored and the overview rotation is set as the default.
                AudioController.Play(m_HQToBaseEditorAudioName);

                AnimateCamera(m_HQToBaseCamera, () =>
                {
                    m_CameraController.IsCameraInputEnabled = true;
                    m_CameraController.SetDefaultRotation(m_CameraBaseOverviewInitialTransform.Rotation);
                    FinaliseBaseEditorMode(a_InitialBaseEditorLoad);
                });
            }
        }
    }

    /// <summary>
    /// The title in HQ mode is always district 0's. In base mode it follows the selected district.
    /// </summary>
    private void UpdateHudTitle(BaseEditorHudScreen.EBaseMode a_Mode)
    {
        int districtID = a_Mode == BaseEditorHudScreen.EBaseMode.HQEditor ? 0 : m_SelectedDistrictID;
        string stringID = DistrictHelper.DistrictIDToStringID(districtID);
        m_BaseEditorMenu.PlayerInfoBar.SetTitle(stringID);
        m_HUD.Title = stringID;
    }

    /// <summary>
    /// Parameterless form so it fits as an Action for AnimateCamera. It counts as a non-initial
    /// switch.
    /// </summary>
    private void FinaliseBaseEditorMode()
    {
      FinaliseBaseEditorMode(false);
    }
    /// <summary>
    /// Commits the target mode and shows its HUD. In base-editor mode it selects district 1 and
    /// tweens there, and only when the tween ends does it re-enable input, refresh the build
    /// button, raise OnSwitchedMode and possibly trigger the base editor guide. HQ mode does the
    /// same at once.
    /// </summary>
    private void FinaliseBaseEditorMode(bool a_InitialBaseEditorLoad)
    {
        m_BaseEditorMode = m_BaseEditorTargetMode;
        m_HUD.ShowHUD(m_BaseEditorMode);
        if (m_BaseEditorMode == BaseEditorHudScreen.EBaseMode.BaseEditor)
        {
            m_CameraController.CorrectCameraRotation();
            // initial config for switch to the mode
            SelectDistrict(1);
            // Marks the tween window so that SwitchToMode leaves input alone until the callback
            // clears it.
            m_FinaliseTweeningToDistrict = true;
            m_CameraController.TweenToLookAt(m_PlayerBase.Districts[m_SelectedDistrictID].DistrictCenter, false, () =>
            {
              m_FinaliseTweeningToDistrict = false;
              UpdateStructureBuildButton();
              if (!a_InitialBaseEditorLoad)
              {
                  m_InputManager.SetEnabled(true);
              }
              Utils.SafeCall(OnSwitchedMode);
              if (TutorialUtils.AreGuidesEnabled()
                  && !Player.Get().IsGuideCompleted(Player.EGuides.BaseEditor))
              {
                TutorialUtils.TriggerGuide(Player.EGuides.BaseEditor);
              } ;
            });
        }
        else
        {
            m_FinaliseTweeningToDistrict = false;
            if (!a_InitialBaseEditorLoad)
            {
                m_InputManager.SetEnabled(true);
            }
            Utils.SafeCall(OnSwitchedMode);
        }
    }
    /// <summary>
    /// Runs the clip as a coroutine on this component, so it stops if the object is destroyed.
    /// </summary>
    private void AnimateCamera(AnimationClip a_Clip, Action a_Completed)
    {
        StartCoroutine(AnimateCameraRoutine(a_Clip, a_Completed));
    }
    private IEnumerator AnimateCameraRoutine(AnimationClip a_Clip, Action a_Completed)
    {
        m_CameraController.BeginAnimationMode();
        m_CameraController.PlayAnimationOnCamera(a_Clip, Vector3.zero);

        // Waits the clip's length in scaled time before handing the camera back and calling
        // a_Completed.
        yield return new WaitForSeconds(a_Clip.length);

        m_CameraController.EndAnimationMode();

        if (a_Completed != null)
        {
            a_Completed();
        }
    }
    #endregion base editor mode selection

    #region district
    /// <summary>
    /// Districts with no DistrictData are locked. With 3 entries in m_Districts and 6 districts,
    /// IDs 3, 4 and 5 get an unlocker. Each unlocker receives, in order: the unlock handler, a
    /// focus callback that deselects and tweens to it, a callback that upgrades the headquarters to
    /// a level equal to the district ID, and one that locks input with the HUD hidden.
    /// </summary>
    private void SetupLockedDistricts()
    {
      for (int i = m_PlayerData.m_Districts.Count; i < m_PlayerBase.Districts.Length; ++i)
      {
        District lockedDistrict = m_PlayerBase.Districts[i];

        DistrictUnlocker districtUnlocker = Instantiate(m_DistrictLockedPrefab) as DistrictUnlocker;
        districtUnlocker.Init(lockedDistrict, m_PlayerBase.Districts[1].DistrictCenter, m_DistrictUnlockingManager, m_CameraController,
          UnlockDistrict, 
          () => 
          {
            DeselectStructure();
            m_CameraController.TweenToLookAt(lockedDistrict.DistrictCenter, true);
          },
          () =>
            {
              StartCoroutine(UpgradeHeadquarters(lockedDistrict.ID));
           }, () =>
            {
              LockUserInput(false);
            });
      }
    }

    #region unlock district sequence

    /// <summary>
    /// Entry point handed to each DistrictUnlocker. The real work is a coroutine.
    /// </summary>
    private void UnlockDistrict(District a_District, AnalyticsPurchaseFunnel a_PurchaseFunnel)
    {
      StartCoroutine(PlayMandatoryDistrictStructureAnimations(a_District, a_PurchaseFunnel));
    }

    /// <summary>
    /// Builds the new district's data, shows the cost on the manual bar and starts the server
    /// unlock query. While that query runs, it adds and animates each mandatory structure one after
    /// another, then waits for the query before finishing.
    /// </summary>
    private IEnumerator PlayMandatoryDistrictStructureAnimations(District a_District, AnalyticsPurchaseFunnel a_PurchaseFunnel)
    {
      int destructiblePresetID = m_PlayerData.GetDestructiblePresetID(a_District.ID);
      DistrictData unlockedDistrictData = PlayerFunctions.CreateUnlockedDistrictData<Structure>(a_District.ID, destructiblePresetID, a_District.Grid, a_District.GridFilled);

      int oldRank = Player.Get().Rank;
      int oldXP = Player.Get().Experience;
      // -1 placeholders that are overwritten by OnQueryFinished. They are read only after
      // queryFinished is true.
      int newRank = -1;
      int newXP = -1;
      int coins = -1;
      List<ChallengeProgress> newlyCompletedChallenges = null;

        bool queryFinished = false;
        // Runs when the server answers. It records rank, XP, reward coins and newly completed
        // challenges, and marks the funnel complete if one was given.
        Action<RankUpData, List<ChallengeProgress>> OnQueryFinished = (RankUpData a_RankUpData, List<ChallengeProgress> a_NewlyCompletedChallenges) =>
        {
            if (a_PurchaseFunnel != null)
            {
                a_PurchaseFunnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Complete_Purchase);
            }

            newRank = a_RankUpData.NewRank;
            newXP = a_RankUpData.NewXP;
            coins = a_RankUpData.RewardGold;
            newlyCompletedChallenges = a_NewlyCompletedChallenges;
            queryFinished = true;
        };

        AllowPlayerInfoAutoSync(false);
        m_ManualPlayerInfoBar.SyncToPlayer();

        int cost = GameData.DistrictsMetaData[a_District.ID].m_Cost;
        ShowCostSpending(cost);

        // Started before the animations so that the request and the building animations overlap.
        DoUnlockDistrictQuery(unlockedDistrictData, OnQueryFinished);

        foreach (StructurePlacement structure in unlockedDistrictData.m_Structures)
        {
          Structure newStructure = null;
          yield return StartCoroutine(a_District.AddStructure(structure, PlayerBase.EUsage.EditorMode, (Structure a_Structure) =>
          {
            newStructure = a_Structure;
          }));
          // Each structure's upgrade animation must end before the next structure is added.
          bool districtBuildingAnimationRunning = true;
          newStructure.ShowUpgradeAnimations(null, () => {
            districtBuildingAnimationRunning = false;
          });

          while (districtBuildingAnimationRunning)
          {
            yield return null;
          }
        }

        // The loop only ends when the query callback has run, so OnDistrictUnlockCompleted always
        // gets real values.
        while (!queryFinished)
        {
            yield return null;
        }

        OnDistrictUnlockCompleted(unlockedDistrictData, oldRank, newRank, oldXP, newXP, coins, newlyCompletedChallenges);
    }

    /// <summary>
    /// Doubles any non-zero music category volume (0.4 becomes 0.8), raises OnDistrictUnlockDone,
    /// and only then adds the district to the working data. The rank-up sequence finishes by
    /// refreshing the build button and showing challenge popups.
    /// </summary>
    private void OnDistrictUnlockCompleted(DistrictData a_NewDistrict, int a_OldRank, int a_NewRank, int a_OldXP, int a_NewXP, int a_Coins,List<ChallengeProgress> a_NewlyCompletedChallenges)
    {
      float musicVol = AudioController.GetCategoryVolume("Music");
      if (musicVol > 0.0f)
      {
          AudioController.SetCategoryVolume("Music", musicVol * 2.0f);
      }
      Utils.SafeCall(OnDistrictUnlockDone);
      m_PlayerData.AddDistrict(a_NewDistrict);

      DisplayRankUpAndEndSequence(a_OldRank, a_NewRank, a_Coins, a_OldXP, a_NewXP, () =>
      {
        UpdateStructureBuildButton();
        Popups.ShowChallengeCompletePopups(a_NewlyCompletedChallenges);
      });
    }

    #endregion unlock district sequence

    /// <summary>
    /// Finishes a required update after a build or upgrade. For a silo it replaces the steel
    /// generator in both the working data and Player's data, relinks the visuals and rebuilds the
    /// context UI. Every path ends with the rank sequence, then selects the structure and shows
    /// challenge popups.
    /// </summary>
    private void OnStructureBuildOrUpgradeCompleted(Structure a_ModifiedStructure, System.Nullable<DateTime> a_GenerationStartTime, int a_OldRank, int a_NewRank, int a_OldXP, int a_NewXP, int a_Coins, List<ChallengeProgress> a_NewlyCompletedChallenges)
    {
      if (a_ModifiedStructure.Definition.m_StructureType == GameData.EStructureType.Silo)
      {
        int districtID = a_ModifiedStructure.DistrictID;
        DistrictData districtData = m_PlayerData.m_Districts[districtID];
        // Silo builds and upgrades expect the server to supply a generation start time, and .Value
        // needs one.
        System.DateTime generationStartTime = a_GenerationStartTime.Value;
        // Above level 1 this is an upgrade. The ID read after lowering Level is taken as the
        // previous level's generator, which is removed from both data sets.
        if (a_ModifiedStructure.Definition.m_Level > 1)
        {
          StructurePlacement structurePlacement = a_ModifiedStructure.Placement;
          structurePlacement.Level--;
          uint oldSteelGeneratorID = structurePlacement.m_StructureID;
          districtData.RemoveSteelGenerator(oldSteelGeneratorID);
          Player.Get().Data.m_Districts[districtID].RemoveSteelGenerator(oldSteelGeneratorID);
        }
        uint newSteelGeneratorID = a_ModifiedStructure.Placement.m_StructureID;
        SteelGenerator newGenerator = districtData.CreateAndAddSteelGenerator(newSteelGeneratorID, generationStartTime);
        Player.Get().Data.m_Districts[districtID].CreateSteelGeneratorCopy(newSteelGeneratorID, newGenerator);

        SteelGeneratorVisuals visuals = a_ModifiedStructure.GetComponentInChildren<SteelGeneratorVisuals>();
        if (visuals != null)
        {
          visuals.LinkToSteelGenerator(newGenerator);
        }

        StructureSilo structureSilo = (StructureSilo)a_ModifiedStructure;
        structureSilo.InitStaticContextUI(m_HUD.ContextUIPanel);
      }

      // Deferred until the rank-up or rank bar sequence has finished.
      Action newStructurePopupOpened = () =>
      {
        SelectStructure(a_ModifiedStructure);
        Popups.ShowChallengeCompletePopups(a_NewlyCompletedChallenges);
        Utils.SafeCall(OnStructureBuild);
      };

      DisplayRankUpAndEndSequence(a_OldRank, a_NewRank, a_Coins, a_OldXP, a_NewXP, newStructurePopupOpened);
    }

    private void OnStructureDestroyed(int a_OldRank, int a_NewRank, int a_OldXP, int a_NewXP, int a_Coins, List<ChallengeProgress> a_NewlyCompletedChallenges)
    {
      DisplayRankUpAndEndSequence(a_OldRank, a_NewRank, a_Coins, a_OldXP, a_NewXP, () =>
      {
        Popups.ShowChallengeCompletePopups(a_NewlyCompletedChallenges);
      });
    }

    /// <summary>
    /// Shared end of every required update. With a rank change it runs the rank-up popup sequence,
    /// whose coin step re-syncs coins and re-enables energy auto-sync. Without one it syncs coins
    /// and animates the rank bar from old to new progress. Both end in onSequenceFinished, which
    /// restores auto-sync, refreshes from Player and unlocks input.
    /// </summary>
    private void DisplayRankUpAndEndSequence(int a_OldRank, int a_NewRank, int a_Coins, int a_OldXP, int a_NewXP, Action a_OnSequenceFinished)
    {
      Action onCoinAnimationFinished = () =>
      {
        m_ManualPlayerInfoBar.SyncCoinsWithPlayerData();
        m_ManualPlayerInfoBar.Update(false);
        m_ManualPlayerInfoBar.PlayerInfoBar.SetAutoSyncEnergy(true);
      };
      Action onSequenceFinished = () =>
      {
        Utils.SafeCall(OnUnlockPopupClosed);
        AllowPlayerInfoAutoSync(true);
        // Called directly to copy coins and credits back and advance the credit revision now that
        // auto-sync is on again.
        OnPlayerInfoChanged();
        UnlockUserInput();
        Utils.SafeCall(a_OnSequenceFinished);
      };

      if (a_OldRank != a_NewRank)
      {
        RankupPopupSequence.Execute(a_OldRank, a_NewRank, a_OldXP, a_NewXP, a_Coins, -1.0f, m_BaseEditorMenu.PlayerInfoBar, SyncRankAndXP, onCoinAnimationFinished, null, onSequenceFinished);
      }
      else
      {
        m_ManualPlayerInfoBar.SyncCoinsWithPlayerData();
        m_ManualPlayerInfoBar.Update(false);
        float oldRankProgress = PlayerFunctions.GetProgressToNextRank(a_OldRank, a_OldXP);
        float newRankProgress = PlayerFunctions.GetProgressToNextRank(a_NewRank, a_NewXP);
        m_BaseEditorMenu.PlayerInfoBar.UpdateRankbar(a_OldRank, a_NewRank, oldRankProgress, newRankProgress, m_RankbarAnimationTime, onSequenceFinished);
      }
    }

    /// <summary>
    /// Given to RankupPopupSequence to update the manual bar's rank and XP at the right moment in
    /// the sequence.
    /// </summary>
    private void SyncRankAndXP()
    {
      m_ManualPlayerInfoBar.SyncRankWithPlayerData();
      m_ManualPlayerInfoBar.SyncExperienceWithPlayerData();
      m_ManualPlayerInfoBar.Update(false);
    }

    /// <summary>
    /// Silo only. It takes and resets the generated steel, adds it capped at m_MaxCredits (900 +
    /// 250 with a max of 1000 gives 1000), and refreshes the bar and context. If the collection
    /// would complete a challenge, the base is flushed at once so its popup can show. Otherwise the
    /// change is queued lazily. Nothing happens when no steel has been generated.
    /// </summary>
    private void CollectGeneratedSteel(Structure a_Structure)
    {
      if (a_Structure.Definition.m_StructureType == GameData.EStructureType.Silo)
      {
        DistrictData districtData = m_PlayerData.m_Districts[a_Structure.DistrictID];
        int generatedSteel = districtData.GetGeneratedSteelAndReset(a_Structure.Placement.m_StructureID);

        if (generatedSteel > 0)
        {
          TestCreditValueInSync();
          m_PlayerData.m_Credits = Mathf.Min(m_PlayerData.m_Credits + generatedSteel, m_PlayerData.m_MaxCredits);
          m_Credits.SubmitValue(m_PlayerData.m_Credits);
          RefreshPlayerInfoBar(false);

          ShowUIForStructure(a_Structure);

          Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> steelCollectionData = m_PlayerData.GetUnprocessedSteelCollections();

          if (ChallengeUtils.WillSteelCollectionTriggerChallengeCompletion(Player.Get().Challenges, steelCollectionData))
          {
            WaitForBaseUpdate((List<ChallengeProgress> a_NewlyCompletedChallenges) => {
              Popups.ShowChallengeCompletePopups(a_NewlyCompletedChallenges); });
          }
          else
          {
            BaseChanged();
          }

          Dictionary<string, string> analyticsParams = AnalyticsUtils.CreateEconParameters(EAnalyticsEconType.Earn, "base", "collect");
          analyticsParams.Add("district_id", a_Structure.DistrictID.ToString());
          analyticsParams.Add("steel_earn", generatedSteel.ToString());
          AnalyticsManager.Get().TrackEcon(analyticsParams);
        }
      }
    }
    #endregion District

    #region District and Structure Selection
    /// <summary>
    /// Moves the "Always" grid highlight from the old district to the new one. HUD title and build
    /// button refresh only in base-editor mode. Re-selecting the current district does nothing.
    /// </summary>
    private void SelectDistrict(int a_DistrictID)
    {
        if (a_DistrictID != m_SelectedDistrictID)
        {
            // Guards the -1 start value and any out-of-range previous ID before hiding.
            if (m_SelectedDistrictID >= 0 && m_SelectedDistrictID < m_PlayerBase.DistrictsTotalIncludingHQ)
            {
                m_PlayerBase.Districts[m_SelectedDistrictID].HideGridModel(District.EDisplayMode.Always);
            }

            m_SelectedDistrictID = a_DistrictID;
            m_PlayerBase.Districts[m_SelectedDistrictID].ShowGridModel(District.EDisplayMode.Always);

            if (m_BaseEditorMode == BaseEditorHudScreen.EBaseMode.BaseEditor)
            {
                UpdateHudTitle(m_BaseEditorMode);
                UpdateStructureBuildButton();
            }
        }
    }

    /// <summary>
    /// The build button is enabled only for unlocked districts other than district 0. With
    /// DistrictsUnlocked at 2, districts 1 and 2 enable it and district 3 does not. In HQ mode the
    /// unlock test uses district 0, and the selected district still has to be non-zero.
    /// </summary>
    private void UpdateStructureBuildButton()
    {
      int districtID = m_BaseEditorMode == BaseEditorHudScreen.EBaseMode.HQEditor ? 0 : m_SelectedDistrictID;
      bool unlocked = districtID <= m_PlayerBase.DistrictsUnlocked;
      bool isCameraInputEnabled = (m_SelectedDistrictID != 0);
      m_HUD.SetStructureBuildButton( unlocked && isCameraInputEnabled );
    }
    #endregion district layout

    #region Structure Selection In Base
    private bool IsStructureInValidPosition(Structure a_Structure)
    {
      return m_PlayerBase.Districts[a_Structure.DistrictID].IsStructureInValidPosition(a_Structure);
    }

    /// <summary>
    /// Moves the selected structure's view to a grid cell and writes the new Position back into its
    /// StructurePlacement in m_PlayerData, found by structure ID. The district is taken from
    /// m_SelectedStructure, so this is only called for the selected structure. Validity is then
    /// re-evaluated and the context UI refreshed.
    /// </summary>
    private void MoveStructure(Structure a_Structure, IntVector2 a_NewGridPosition)
    {
      int districtID = m_SelectedStructure.DistrictID;
      District district = m_PlayerBase.Districts[districtID];
      List<StructurePlacement> districtStructures = m_PlayerData.m_Districts[districtID].m_Structures;

      int structureIndex = districtStructures.FindIndex(s => { return s.m_StructureID == m_SelectedStructure.Placement.m_StructureID; });
      district.MoveStructure(m_SelectedStructure, a_NewGridPosition);
      StructurePlacement placement = districtStructures[structureIndex];
      placement.Position = a_NewGridPosition;
      districtStructures[structureIndex] = placement;

      bool isInValidPosition = district.IsStructureInValidPosition(a_Structure);
      a_Structure.OnMove(isInValidPosition);

      ShowUIForStructure(a_Structure);
    }

    /// <summary>
    /// In HQ mode only unit slots can be selected. In base mode any non-null structure can.
    /// </summary>
    private bool CanSelectStructure(Structure a_Structure)
    {
      return a_Structure != null && (m_BaseEditorMode == BaseEditorHudScreen.EBaseMode.HQEditor ? a_Structure.Definition.m_StructureType == GameData.EStructureType.UnitSlot : true);
    }

    /// <summary>
    /// Returns true whenever the touched structure differs from the current selection, including
    /// when that change ends in a deselect.
    /// </summary>
    private bool UpdateSelectedStructure(Structure a_Structure)
    {
        bool newSelection = false;
        if (a_Structure != m_SelectedStructure)
        {
            if (CanSelectStructure(a_Structure))
            {
                SelectStructure(a_Structure);
            }
            else
            {
                DeselectStructure();
            }
            newSelection = true;
        }
        return newSelection;
    }

    /// <summary>
    /// A drag can only start on a structure that is already selected. Turrets and destructibles
    /// never move.
    /// </summary>
    private bool CanStructureStartMoving(Structure a_Structure)
    {
        return a_Structure != null && a_Structure == m_SelectedStructure && a_Structure.Definition.m_StructureType != GameData.EStructureType.Turret && a_Structure.Definition.m_StructureType != GameData.EStructureType.Destructible;
    }

    /// <summary>
    /// Records the finger offset and marks the drag as active, then shows the build grid. The start
    /// cell is remembered only if it is valid, and any camera momentum is cleared. The camera is
    /// also told to keep the structure in view.
    /// </summary>
    private void StructureMoveStart(Structure a_Structure, Ray a_Ray)
    {
        Vector3 structurePosition = a_Structure.transform.position;
        m_MoveStructureOffset = ProjectionUtility.GetGroundIntersectionPosition(a_Ray) - structurePosition;
        m_MovingStructure = true;
        ShowBuildGrid(m_SelectedStructure);

        if (IsStructureInValidPosition(a_Structure))
        {
            m_IsMovingFromOriginalValidLocation = true;
            m_MovedStructureOriginalLocation = m_SelectedStructure.GridPosition;
        }
        else
        {
            m_IsMovingFromOriginalValidLocation = false;
        }

        m_AverageVectorTracker.Reset();
        m_CameraController.StopPanning();
        m_CameraController.KeepBoundsInView(m_SelectedStructure.Centre, m_SelectedStructure.WorldDimensions);
    }

    /// <summary>
    /// Converts the finger's ground point, minus the start offset, to a grid cell clamped so the
    /// structure fits. It does nothing until the cell changes. The first change lifts the structure
    /// from its valid start spot, and each change updates placement, validity tint and camera
    /// bounds.
    /// </summary>
    private void StructureMoveUpdate(Ray a_Ray)
    {
        Vector3 structurePosition = ProjectionUtility.GetGroundIntersectionPosition(a_Ray) - m_MoveStructureOffset;
        District district = m_PlayerBase.Districts[m_SelectedStructure.DistrictID];
        IntVector2 stuctureGridPosition = district.GetGridCoordinatesForWorldPosition(structurePosition);
        stuctureGridPosition = district.ClampGridPositionForStructureSize(stuctureGridPosition, m_SelectedStructure);
        if (stuctureGridPosition != m_SelectedStructure.GridPosition)
        {
            if (m_IsMovingFromOriginalValidLocation)
            {
                district.LiftStructure(m_SelectedStructure);
                m_IsMovingFromOriginalValidLocation = false;
            }
            MoveStructure(m_SelectedStructure, stuctureGridPosition);

            bool isValid = district.IsStructureInValidPosition(m_SelectedStructure);
            m_SelectedStructure.SetInteractionState(isValid ? InteractionAnimations.EInteractionState.Moving : InteractionAnimations.EInteractionState.Invalid);

            m_CameraController.KeepBoundsInView(m_SelectedStructure.Centre, m_SelectedStructure.WorldDimensions);
        }
    }

    /// <summary>
    /// Ends a drag. On a valid cell it hides the grid, plays the valid sound, and, if the structure
    /// was lifted, places it and queues a base change. On an invalid cell the structure stays where
    /// it is, still selected, until FinaliseBaseEditorActions or ClearSelectedStructure move it
    /// back.
    /// </summary>
    private void StructureMoveFinished()
    {
        m_MovingStructure = false;
        if (IsStructureInValidPosition(m_SelectedStructure))
        {
            HideBuildGrid(m_SelectedStructure);
            m_SelectedStructure.SetInteractionState(InteractionAnimations.EInteractionState.Selected);
            AudioController.Play(m_PlaceStructureValidAudioName);

            if (!m_IsMovingFromOriginalValidLocation)
            {
                District district = m_PlayerBase.Districts[m_SelectedStructure.DistrictID];
                district.PlaceStructure(m_SelectedStructure, m_MovedStructureOriginalLocation);
                BaseChanged();
            }
        }
        else
        {
            AudioController.Play(m_PlaceStructureInvalidAudioName);
        }
        m_CameraController.ClearBoundsInView();
    }

    /// <summary>
    /// Runs before every HUD action. A selected structure left on an invalid cell is put back on
    /// its original cell, placed into the grid and shown as selected again.
    /// </summary>
    private void FinaliseBaseEditorActions()
    {
        if (m_SelectedStructure != null && !IsStructureInValidPosition(m_SelectedStructure))
        {
            MoveStructure(m_SelectedStructure, m_MovedStructureOriginalLocation);
            District district = m_PlayerBase.Districts[m_SelectedStructure.DistrictID];
            district.PlaceStructure(m_SelectedStructure, m_SelectedStructure.GridPosition);
            m_SelectedStructure.SetInteractionState(InteractionAnimations.EInteractionState.Selected);
            HideBuildGrid(m_SelectedStructure);
        }
    }
    #endregion Structure Selection In Base

    #region input

    /// <summary>
    /// Pinch gestures go straight to the camera zoom.
    /// </summary>
    private void OnPinchStart(Vector3 a_Position1, Vector3 a_Position2)
    {
        m_CameraController.ZoomStart(a_Position1, a_Position2);
    }

    private void OnPinchUpdate(Vector3 a_Position1, Vector3 a_Position2)
    {
        m_CameraController.ZoomUpdate(a_Position1, a_Position2);
    }

    private void OnPinchFinished()
    {
        m_CameraController.ZoomStop();
    }

    /// <summary>
    /// A touch on an already selected, movable structure begins a drag immediately.
    /// </summary>
    private void OnStructureTouched(Unit a_Structure, Ray a_Ray, Vector3 a_HitPosition)
    {
        Structure structure = a_Structure.GetComponent<Structure>();

        if (CanStructureStartMoving(structure))
        {
            StructureMoveStart(structure, a_Ray);
        }
    }

    /// <summary>
    /// Holding a structure selects it, and if that changed the selection and the structure can
    /// move, the drag starts straight away.
    /// </summary>
    private void OnStructureHeld(Unit a_Structure, Ray a_Ray, Vector3 a_HitPosition)
    {
        Structure structure = a_Structure.GetComponent<Structure>();

        bool selectionChanged = UpdateSelectedStructure(structure);

        if (selectionChanged && CanStructureStartMoving(structure))
        {
            StructureMoveStart(structure, a_Ray);
        }
    }

    private void OnStructureTapped(Unit a_Structure, Ray a_Ray, Vector3 a_HitPosition)
    {
        Structure structure = a_Structure.GetComponent<Structure>();
        UpdateSelectedStructure(structure);
    }

    /// <summary>
    /// Tapping empty ground deselects, with the deselect sound.
    /// </summary>
    private void OnGroundTapped()
    {
        DeselectStructure(true);
    }

    /// <summary>
    /// Starts manual panning from the ground point under the finger and records the swipe origin
    /// district. Swipes are only tracked in the base editor, since the HQ has a single district
    /// view.
    /// </summary>
    private void OnWorldTouched(Ray a_Ray, Vector3 a_WorldPosition, Vector2 a_TouchPosition)
    {
        m_PrevPosition = a_TouchPosition;
        m_AverageVectorTracker.Reset();

        m_DistrictIDAtTouchStart = m_SelectedDistrictID;

        m_CameraController.StartManualPanning(ProjectionUtility.GetWorldGroundPosition(ProjectionUtility.ConvertScreenPixelsToScreenSpace(m_PrevPosition)));
        if (m_BaseEditorMode == BaseEditorHudScreen.EBaseMode.BaseEditor)
        {
          m_SwipeTracker.Start(a_TouchPosition);
        }
    }

    /// <summary>
    /// While dragging a structure, each update moves the structure and cancels the swipe, so a drag
    /// never counts as a district swipe. Otherwise the pixel delta (previous minus current) is
    /// recorded for momentum and the camera pans to follow.
    /// </summary>
    private void OnDragOnWorld(Ray a_Ray, Vector3 a_WorldPosition, Vector2 a_TouchPosition)
    {
      m_SwipeTracker.Update(Time.deltaTime, a_TouchPosition);

      if (m_MovingStructure)
      {
          StructureMoveUpdate(a_Ray);
          m_SwipeTracker.Cancel();
      }
      else
      {
        m_AverageVectorTracker.Push(m_PrevPosition - (Vector3)a_TouchPosition, Time.deltaTime);
        m_PrevPosition = a_TouchPosition;
        m_CameraController.UpdateManualPanning(ProjectionUtility.GetWorldGroundPosition(ProjectionUtility.ConvertScreenPixelsToScreenSpace(m_PrevPosition)));
      }
    }

    /// <summary>
    /// A left swipe selects the next district and a right swipe the previous one, both counted from
    /// the district at touch start. Neither works while zoomed or at the ends of the district
    /// array. Then, if the tracker has any duration in the last 0.25 seconds, manual panning is
    /// stopped through StopManualPanning; otherwise all panning stops.
    /// </summary>
    private void OnWorldTouchFinished()
    {
      switch(m_SwipeTracker.Finish())
      {
        case SwipeTracker.SwipeKind.SwipeLeft:
        if (m_DistrictIDAtTouchStart + 1 < m_PlayerBase.Districts.Length && !m_CameraController.Zoomed)
        {
          DeselectStructure();
          SelectDistrict(m_DistrictIDAtTouchStart + 1);
          m_CameraController.TweenToLookAt(m_PlayerBase.Districts[m_SelectedDistrictID].DistrictCenter, true);
        }
        break;
        case SwipeTracker.SwipeKind.SwipeRight:
        if (m_DistrictIDAtTouchStart > 0 && !m_CameraController.Zoomed)
        {
          DeselectStructure();
          SelectDistrict(m_DistrictIDAtTouchStart - 1);
          m_CameraController.TweenToLookAt(m_PlayerBase.Districts[m_SelectedDistrictID].DistrictCenter, true);
        }
        break;

      }
      float totalDuration;
      Vector3 totalDistance;
      m_AverageVectorTracker.GetTotalsForPastPeriod(m_MomentumMeasurePeriod, out totalDistance, out totalDuration);
      if (totalDuration > 0.0f)
      {
        m_CameraController.StopManualPanning();
      }
      else
      {
        m_CameraController.StopPanning();
      }
    }

    /// <summary>
    /// Only ends a drag if one is active. Touches that merely selected do nothing here.
    /// </summary>
    private void OnStructureTouchFinished()
    {
        if (m_MovingStructure)
        {
            StructureMoveFinished();
        }
    }

    /// <summary>
    /// Touches on the GUI freeze the camera so they do not pan the world as well.
    /// </summary>
    private void OnGUITouched()
    {
      if (m_CameraController != null)
      {
        m_CameraController.IsCameraInputEnabled = false;
      }
    }

    /// <summary>
    /// Camera input comes back after a GUI touch except in HQ mode, where camera input stays off.
    /// </summary>
    private void OnGUITouchFinished()
    {
      if (m_CameraController != null && m_BaseEditorMode != BaseEditorHudScreen.EBaseMode.HQEditor)
      {
        m_CameraController.IsCameraInputEnabled = true;
      }
    }
    #endregion input

    #region context ui

    /// <summary>
    /// Picks the HUD context panel from the structure type. Silos show upgrade and collect state,
    /// with collect offered only while credits are below the maximum. Unit slots show their unit
    /// and whether the slot is mandatory. Types not listed hide the context.
    /// </summary>
    private void ShowUIForStructure(Structure a_Structure)
    {
        switch (a_Structure.Definition.m_StructureType)
        {
            case GameData.EStructureType.UnitSlot:
                StructureUnitSlot unitSlot = a_Structure as StructureUnitSlot; // cannot use GetValidStructureAs as it also matches child classes e.g. StructureUnitSlot
                AvailableUnit availableUnit = null;
                UnitSlot slotObject = unitSlot.UnitSlot;
                if (slotObject)
                {
                  availableUnit = slotObject.UnitInfo;
                }
                m_HUD.ShowUnitSlotContext(BaseEditorFunctions.IsMandatoryUnitSlot(unitSlot.UnitSlot.SlotID), availableUnit);
                break;
            case GameData.EStructureType.Destructible:
                m_HUD.ShowDestructibleContext(true);
                break;
            case GameData.EStructureType.Silo:
                m_HUD.ShowUpgradeCollectStructureContext(IsStructureUpgradeable(a_Structure), Player.Get().Credits < Player.Get().MaxCredits, SecondsUntilCanCollect(a_Structure), a_Structure.Definition.m_SecondsPerSteel);
                break;
            case GameData.EStructureType.Generator:
            case GameData.EStructureType.Roadblock:
            case GameData.EStructureType.Wall:
            case GameData.EStructureType.Turret:
                m_HUD.ShowUpgradeStructureContext(IsStructureUpgradeable(a_Structure));
                break;
            default:
                m_HUD.HideCurrentContext();
                break;
        }
    }

    /// <summary>
    /// Upgradeable means a definition exists for the next level and the structure currently sits on
    /// a valid cell.
    /// </summary>
    private bool IsStructureUpgradeable(Structure a_Structure)
    {
        GameData.StructureDefinition upgradedDefinition = null;
        int nextLevel = a_Structure.Definition.m_Level + 1;
        bool isUpgradable = GameData.FindStructureDefinition(a_Structure.Definition.m_StructureType, nextLevel, out upgradedDefinition);
        District district = m_PlayerBase.Districts[a_Structure.DistrictID];
        isUpgradable = isUpgradable && district.IsStructureInValidPosition(a_Structure);
        return isUpgradable;
    }

    /// <summary>
    /// Seconds left before the next steel can be collected. With 60 seconds per steel and 45
    /// seconds since the last collection this gives 15. It goes negative once steel is ready.
    /// </summary>
    private float SecondsUntilCanCollect(Structure a_Structure)
    {
      int districtID = a_Structure.DistrictID;
      uint structureID = a_Structure.Placement.m_StructureID;
      int secondsPerSteel = a_Structure.Definition.m_SecondsPerSteel;
      DateTime lastCollectTime = m_PlayerData.m_Districts[districtID].m_SteelGenerators[structureID].LastCollectTime;
      double secondsSinceLastCollect = (Player.Get().NowUTC - lastCollectTime).TotalSeconds;

      return (float)(secondsPerSteel - secondsSinceLastCollect);
    }

    /// <summary>
    /// Checks run in order, and the first failure is returned: rank below the level-1 unlock rank,
    /// then the per-district cap (0 means no cap), then whether any valid grid position exists.
    /// </summary>
    private StructureInfo.EStructurePlacementState CanPlaceStructure(GameData.EStructureType a_StructureType, DistrictData a_DistrictData)
    {
      GameData.StructureDefinition structureDefinition;
      GameData.FindStructureDefinition(a_StructureType, 1, out structureDefinition);

      int unlockRank = structureDefinition.m_UnlockRank;
      if (Player.Get().Rank < unlockRank)
        return StructureInfo.EStructurePlacementState.RankTooLow;

      if(structureDefinition.m_MaxAllowedPerDistrict > 0 && a_DistrictData.GetStructureCount(a_StructureType) >= structureDefinition.m_MaxAllowedPerDistrict)
      {
        return StructureInfo.EStructurePlacementState.MaxStructuresReached;
      }

      IntVector2 position;
      District district = m_PlayerBase.Districts[a_DistrictData.m_DistrictID];
      if(!BaseEditorFunctions.FindFirstValidPosition(district.Grid, district.GridFilled, structureDefinition, out position))
      {
        return StructureInfo.EStructurePlacementState.NoValidPosition;
      }

      return StructureInfo.EStructurePlacementState.OK;
    }

    /// <summary>
    /// Offers silo, wall and unit slot builds for the district. The chooser uses CanPlaceStructure
    /// to grey out options and calls BuildStructure on a choice.
    /// </summary>
    private void ShowStructureSelectScreen(District a_District)
    {
      SelectStructureScreen structureSelect = m_BaseEditorMenu.GetScreen<SelectStructureScreen>();
      SelectStructureScreen.SelectableStructure[] selectableStructures = new SelectStructureScreen.SelectableStructure[]
      {
        new SelectStructureScreen.SelectableStructure(GameData.EStructureType.Silo, "Button_Silo"),
        new SelectStructureScreen.SelectableStructure(GameData.EStructureType.Wall, "Button_Wall"),
        new SelectStructureScreen.SelectableStructure(GameData.EStructureType.UnitSlot, "Button_UnitSlot")
      };
      DistrictData districtData = m_PlayerData.m_Districts[a_District.ID];
      structureSelect.ChooseStructure(districtData, selectableStructures, CanPlaceStructure, (GameData.EStructureType a_StructureType, AnalyticsPurchaseFunnel a_PurchaseFunnel) => { BuildStructure(a_District, a_StructureType, a_PurchaseFunnel); });
      m_BaseEditorMenu.GoToScreen(structureSelect);
    }

    /// <summary>
    /// Tries to build at the grid cell under the camera's look-at point, or the nearest valid cell.
    /// If there is no level-1 definition or no free cell, nothing happens.
    /// </summary>
    private void BuildStructure(District a_District, GameData.EStructureType a_StructureType, AnalyticsPurchaseFunnel a_PurchaseFunnel)
    {
      Vector3 lookAt = m_CameraController.GetCameraLookAtGroundPosition();
      IntVector2 requestedPosition = a_District.GetGridCoordinatesForWorldPosition(lookAt);

      GameData.StructureDefinition structureDefinition;

      if (GameData.FindValidStructureDefinition(a_StructureType, 1, out structureDefinition))
      {
        IntVector2 validPosition;
        if (BaseEditorFunctions.FindFirstValidPositionNearPoint(a_District.Grid, a_District.GridFilled, structureDefinition, requestedPosition, out validPosition))
        {
          StartCoroutine(BuildStructure(a_District, structureDefinition, validPosition, a_PurchaseFunnel));
        }
      }
    }

    /// <summary>
    /// Locks input and hides the HUD, adds the structure's view, previews the cost and plays its
    /// build animation. Only after the animation does it add the structure to m_PlayerData, submit
    /// credits, send analytics and start the required update that ends the sequence and unlocks
    /// input.
    /// </summary>
    IEnumerator BuildStructure(District a_District, GameData.StructureDefinition a_StructureDefinition, IntVector2 a_ValidPosition, AnalyticsPurchaseFunnel a_PurchaseFunnel)
    {
      LockUserInput(false);
      StructurePlacement newStructurePlacement = m_PlayerData.GetStructurePlacementForAdd(a_District.ID, a_StructureDefinition, a_ValidPosition);
      Structure createdStructure = null;

      yield return StartCoroutine(a_District.AddStructure(newStructurePlacement, PlayerBase.EUsage.EditorMode, (Structure a_Structure) =>
      {
        createdStructure = a_Structure;
      }));

      RefreshPlayerInfoBar(false);

      // When zoomed the new structure could be off screen, so the camera tweens to it.
      if (m_CameraController.Zoomed)
      {
        m_CameraController.TweenToLookAt(createdStructure.transform.position, false);
      }

      DeselectStructure();

      AllowPlayerInfoAutoSync(false);
      m_ManualPlayerInfoBar.SyncToPlayer();

      int cost = a_StructureDefinition.GetCostForDistrict(a_District.ID);
      Dictionary<string, string> analyticsParams = AnalyticsUtils.CreateEconParameters(EAnalyticsEconType.Spend, "base", "build_structure");
      AnalyticsUtils.AddSteelSpendParameters(analyticsParams, cost);
      ShowCostSpending(cost);
      createdStructure.ShowUpgradeAnimations(null, () =>
      {
        TestCreditValueInSync();
        m_PlayerData.AddStructure(a_District.ID, a_StructureDefinition, a_ValidPosition);
        m_Credits.SubmitValue(m_PlayerData.m_Credits);

        analyticsParams.Add("structure_type", a_StructureDefinition.m_StructureType.ToString());
        analyticsParams.Add("structure_level", a_StructureDefinition.m_Level.ToString());
        analyticsParams.Add("district_id", a_District.ID.ToString());

        AnalyticsManager.Get().TrackEcon(analyticsParams);

        RequiredUpdateBase(createdStructure, a_PurchaseFunnel);
      });
    }

    /// <summary>
    /// The chooser returns a source slot ID, which OnUnitChosen swaps into this structure's slot
    /// with highlighting.
    /// </summary>
    private void ShowUnitSelectScreen(StructureUnitSlot a_UnitSlotStructure)
    {
        SelectUnitScreen selectUnitScreen = m_BaseEditorMenu.GetScreen<SelectUnitScreen>();
        selectUnitScreen.OpenSelectUnitScreen(m_PlayerData.m_AvailableUnits, a_UnitSlotStructure.UnitSlot.SlotID, unitSlotID => OnUnitChosen(a_UnitSlotStructure, unitSlotID),
          (AvailableUnit a_Unit, out string a_Reason) => GetUnitAvailability(a_Unit, a_UnitSlotStructure.UnitSlot, out a_Reason), string.Empty);
        m_BaseEditorMenu.GoToScreen(selectUnitScreen);
    }

    /// <summary>
    /// A unit from the attack squad cannot be placed into an empty slot. Units already in the base
    /// are offered with their district as the reason. All others are freely available.
    /// </summary>
    private UnitAvailabilityState.EState GetUnitAvailability(AvailableUnit a_Unit, UnitSlot a_UnitSlot, out string a_Reason)
    {
      if (Player.Get().IsUnitInAttackSquad(a_Unit) && !a_UnitSlot.HasUnitSet)
      {
        a_Reason = "Label_HQUnitCannotSwap";
        return UnitAvailabilityState.EState.NOT_AVAILABLE;
      }
      else if (Player.Get().IsUnitUsedInBase(a_Unit))
      {
        a_Reason = UnitAvailabilityState.GetDistrictIDStringForUnit(a_Unit);
        return UnitAvailabilityState.EState.USED_IN_BASE_AVAILABLE;
      }
      else
      {
        a_Reason = string.Empty;
        return UnitAvailabilityState.EState.AVAILABLE;
      }
    }

    /// <summary>
    /// Used by the mission, event and shop screens. Both slots are looked up by ID, and no
    /// highlight is shown.
    /// </summary>
    private void OnUnitChosen(int a_DestSlotID, int a_SourceSlotID)
    {
      StructureUnitSlot destinationStructureUnitSlot = m_PlayerBase.GetStructureUnitSlot(a_DestSlotID);
      StructureUnitSlot sourceStructureUnitSlot = m_PlayerBase.GetStructureUnitSlot(a_SourceSlotID);
      SwapUnits(destinationStructureUnitSlot, a_DestSlotID, false, sourceStructureUnitSlot, a_SourceSlotID);
    }

    private void OnUnitChosen(StructureUnitSlot a_UnitSlotStructure, int a_SourceUnitSlotID)
    {
        int unitSlotID = a_UnitSlotStructure.UnitSlot.SlotID;
        StructureUnitSlot oldUnitSlotStructure = m_PlayerBase.GetStructureUnitSlot(a_SourceUnitSlotID);
        SwapUnits(a_UnitSlotStructure, unitSlotID, true, oldUnitSlotStructure, a_SourceUnitSlotID);
    }

    /// <summary>
    /// A gifted unit leaves the base, so its model is cleared when it sat in a district slot.
    /// </summary>
    private void OnUnitGifted(int a_UnitSlotID)
    {
      if(BaseEditorFunctions.IsDistrictSlot(a_UnitSlotID) )
        {
          ClearUnitModel(a_UnitSlotID);             
        }
    }
        
    /// <summary>
    /// Swaps two slots' units in m_PlayerData and refreshes both structures. Either structure may
    /// be null for slots without one. A swap that would complete a challenge is flushed at once to
    /// show its popup; otherwise it is queued lazily. Returns false, changing nothing, when both
    /// IDs are equal.
    /// </summary>
    private bool SwapUnits(StructureUnitSlot a_UnitSlotStructure, int a_UnitSlotID, bool a_HighlightNewUnit, StructureUnitSlot a_OtherUnitSlotStructure, int a_OtherSlotID)
    {
        if (a_UnitSlotID == a_OtherSlotID)
        {
            return false;

        }
        
        m_PlayerData.SwapUnitsInSlots(a_UnitSlotID, a_OtherSlotID);
        
        UpdateStructureUnitSlotForNewUnit(a_UnitSlotStructure, a_UnitSlotID, a_HighlightNewUnit);
        UpdateStructureUnitSlotForNewUnit(a_OtherUnitSlotStructure, a_OtherSlotID, false);

        if (ChallengeUtils.WillUnitMovesTriggerChallengeCompletion(Player.Get().Challenges, m_PlayerData))
        {
          WaitForBaseUpdate((List<ChallengeProgress> a_NewlyCompletedChallenges) => {
            Popups.ShowChallengeCompletePopups(a_NewlyCompletedChallenges); });
        }
        else
        {
          BaseChanged();
        }

        return true;
    }

    /// <summary>
    /// Redraws a slot from m_PlayerData: clears the model for an empty slot, otherwise spawns the
    /// unit. Null structures are skipped.
    /// </summary>
    private void UpdateStructureUnitSlotForNewUnit(StructureUnitSlot a_UnitSlotStructure, int a_SlotID, bool a_HighlightUnit)
    {
        if (a_UnitSlotStructure != null)
        {
            AvailableUnit unit = m_PlayerData.m_AvailableUnits[a_SlotID];
            if (unit == null)
            {
                a_UnitSlotStructure.UnitSlot.ClearUnitModel();
            }
            else
            {
                a_UnitSlotStructure.UnitSlot.SpawnUnitModel(unit, a_HighlightUnit);
            }
            UpdateContextUIForUnitSlotStructure(a_UnitSlotStructure, a_SlotID);
        }
    }

    /// <summary>
    /// The selected slot shows the full context and HUD panel. Other slots in the selected
    /// structure's district show the minimal context. Everything else stays hidden.
    /// </summary>
    private void UpdateContextUIForUnitSlotStructure(StructureUnitSlot a_UnitSlotStructure, int a_SlotID)
    {
        a_UnitSlotStructure.HideContextUI();

        if (a_UnitSlotStructure == m_SelectedStructure)
        {
            m_SelectedStructure.ShowContextUI(m_HUD.ContextUIPanel, Structure.EContextUIMode.Default, m_BaseEditorMode);
            bool isMandatoryUnitSlot = BaseEditorFunctions.IsMandatoryUnitSlot(a_SlotID);
            BaseEditorHudScreen hud = m_BaseEditorMenu.GetScreen<BaseEditorHudScreen>();
            hud.ShowUnitSlotContext(isMandatoryUnitSlot, m_PlayerData.m_AvailableUnits[a_SlotID]);
        }
        else if (m_SelectedStructure != null && a_UnitSlotStructure.DistrictID == m_SelectedStructure.DistrictID)
        {
            a_UnitSlotStructure.ShowContextUI(m_HUD.ContextUIPanel, Structure.EContextUIMode.Minimal, m_BaseEditorMode);
        }
        else
        {
            a_UnitSlotStructure.HideContextUI();
        }
    }

    /// <summary>
    /// The evolution screen gets the slot's unit, the whole unit list and EvolveUnits as its
    /// confirm action.
    /// </summary>
    private void ShowEvolutionScreen(UnitSlot a_UnitSlot)
    {
        EvolutionScreen evolutionScreen = m_BaseEditorMenu.GetScreen<EvolutionScreen>();
        evolutionScreen.OpenEvolutionScreen(m_PlayerData.m_AvailableUnits[a_UnitSlot.SlotID], m_PlayerData.m_AvailableUnits, EvolveUnits);
        m_BaseEditorMenu.GoToScreen(evolutionScreen);
    }

    private void ShowFusionScreen(UnitSlot a_UnitSlot)
    {
        FusionScreen fusionScreen = m_BaseEditorMenu.GetScreen<FusionScreen>();
        fusionScreen.OpenFusionScreen(m_PlayerData.m_AvailableUnits[a_UnitSlot.SlotID], m_PlayerData.m_AvailableUnits, FuseUnits);
        m_BaseEditorMenu.GoToScreen(fusionScreen);
    }

    /// <summary>
    /// Sends the evolve request together with the pending steel collections. On success the
    /// collections are marked processed, a material unit's model is cleared if it was in a district
    /// slot, the base unit's model and context are refreshed, and challenges go back to the caller.
    /// </summary>
    private void EvolveUnits(int a_BaseUnit, int a_MaterialUnit, System.Action<List<ChallengeProgress>> a_EvolutionCompletedCallback)
    {
      QueueRequiredBaseUpdateQuery((PlayerData a_PlayerData, Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> a_ProcessedSteelCollections, Action a_Success)
       => 
       {
          Player.Get().EvolveUnit(a_PlayerData, a_ProcessedSteelCollections, a_BaseUnit, a_MaterialUnit, (List<ChallengeProgress> a_NewlyCompletedChallenges) =>
                                {
                                    a_Success();

                                    if (BaseEditorFunctions.IsDistrictSlot(a_MaterialUnit))
                                    {
                                        ClearUnitModel(a_MaterialUnit);
                                    }

                                    StructureUnitSlot structureUnitSlot = m_PlayerBase.GetStructureUnitSlot(a_BaseUnit);
                                    structureUnitSlot.UnitSlot.SpawnUnitModel(m_PlayerData.m_AvailableUnits[a_BaseUnit], false);
                                    structureUnitSlot.ShowContextUI(m_HUD.ContextUIPanel, Structure.EContextUIMode.Default, m_BaseEditorMode);

                                    ShowUIForStructure(structureUnitSlot);
                                    a_EvolutionCompletedCallback(a_NewlyCompletedChallenges);
                                });
       });
    }

    /// <summary>
    /// Like EvolveUnits, but every district-slot material is cleared, and it is the currently
    /// selected structure that gets the fused unit's info.
    /// </summary>
    private void FuseUnits(int a_BaseUnit, int[] a_MaterialUnits, System.Action<List<ChallengeProgress>> a_FusionCompletedCallback)
    {
      QueueRequiredBaseUpdateQuery((PlayerData a_PlayerData, Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> a_ProcessedSteelCollections, Action a_Success)
       => 
       {
        Player.Get().FuseUnits(a_PlayerData, a_ProcessedSteelCollections, a_BaseUnit, a_MaterialUnits, (List<ChallengeProgress> a_NewlyCompletedChallenges) => 
                              { 
                                  a_Success();

                                  foreach (int materialUnit in a_MaterialUnits)
                                  {
                                      if (BaseEditorFunctions.IsDistrictSlot(materialUnit))
                                      {
                                          ClearUnitModel(materialUnit);
                                      }
                                  }
                                  StructureUnitSlot unitSlotStructure = m_SelectedStructure as StructureUnitSlot;
                                  unitSlotStructure.UnitSlot.UpdateUnitInfo(m_PlayerData.m_AvailableUnits[a_BaseUnit]);
                                  unitSlotStructure.ShowContextUI(m_HUD.ContextUIPanel, Structure.EContextUIMode.Default, m_BaseEditorMode);

                                  a_FusionCompletedCallback(a_NewlyCompletedChallenges);
                              });
       });
    }

    /// <summary>
    /// Sells through the same queued query. Only a district-slot unit needs its model cleared here.
    /// </summary>
    private void SellUnit(int a_SellUnitSlotID, System.Action<List<ChallengeProgress>> a_SellSucces)
    {
        QueueRequiredBaseUpdateQuery((PlayerData a_PlayerData, Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> a_ProcessedSteelCollections, Action a_Success)
        =>
        {
          Player.Get().SellUnit(a_PlayerData, a_ProcessedSteelCollections, a_SellUnitSlotID, (List<ChallengeProgress> a_NewlyCompletedChallenges) =>
                                {
                                    a_Success();

                                    if (BaseEditorFunctions.IsDistrictSlot(a_SellUnitSlotID))
                                    {
                                        ClearUnitModel(a_SellUnitSlotID);
                                    }

                                    Utils.SafeCall(a_SellSucces, a_NewlyCompletedChallenges);
                                });
        });
    }

    /// <summary>
    /// Does nothing while a tutorial mode switch is in progress. It drops the previous selection
    /// and shows the build grid only for destructibles (others play the select sound). Then it
    /// highlights the structure, shows its HUD context, and shows context UI on every unit slot in
    /// the district when a unit slot was picked.
    /// </summary>
    private void SelectStructure(Structure a_Structure)
    {
        if (!m_IsTutorial)
        {
            bool destructibleSelected = a_Structure.Definition.m_StructureType == GameData.EStructureType.Destructible;

            if (m_SelectedStructure != null)
            {
                m_SelectedStructure.SetInteractionState(InteractionAnimations.EInteractionState.None);
                // "new" is the mode of the structure being selected, "old" that of the one selected before.
                District.EDisplayMode newDisplayMode = GetDisplayModeForStructureType(a_Structure.Definition.m_StructureType);
                District.EDisplayMode oldDisplayMode = GetDisplayModeForStructureType(m_SelectedStructure.Definition.m_StructureType);
                bool sameDisplayMode = oldDisplayMode == newDisplayMode;
                // The old grid stays up only when the new pick is a destructible in the same
                // district with the same grid display mode, because ShowBuildGrid then redraws it
                // anyway.
                if (m_SelectedStructure.DistrictID != a_Structure.DistrictID || !destructibleSelected || !sameDisplayMode)
                {
                    HideBuildGrid(m_SelectedStructure);
                }
            }

            ClearSelectedStructure();

            if (destructibleSelected)
            {
                ShowBuildGrid(a_Structure);
            }
            else
            {
                AudioController.Play(m_SelectStructureAudioName);
            }

            a_Structure.SetInteractionState(InteractionAnimations.EInteractionState.Selected);
            ShowUIForStructure(a_Structure);

            m_SelectedStructure = a_Structure;

            if (m_SelectedStructure.Definition.m_StructureType == GameData.EStructureType.UnitSlot)
            {
                District structureDistrict = m_PlayerBase.Districts[m_SelectedStructure.DistrictID];
                BaseEditorFunctions.ShowContextUIOnAllUnitSlots(structureDistrict, m_SelectedStructure, m_HUD.ContextUIPanel, m_BaseEditorMode);
            }
            else
            {
                m_SelectedStructure.ShowContextUI(m_HUD.ContextUIPanel, Structure.EContextUIMode.Default, m_BaseEditorMode);
            }
        }
    }

    /// <summary>
    /// Hides the grid and HUD context of the current selection. The sound plays only when asked,
    /// which only ground taps do.
    /// </summary>
    private void DeselectStructure(bool a_PlayAudio = false)
    {
        if (m_SelectedStructure != null)
        {
            HideBuildGrid(m_SelectedStructure);
            m_SelectedStructure.SetInteractionState(InteractionAnimations.EInteractionState.None);
            ClearSelectedStructure();
            m_HUD.HideCurrentContext();

            if (a_PlayAudio)
            {
                AudioController.Play(m_DeselectStructureAudioName);
            }
        }
    }

    /// <summary>
    /// Ends any active drag, puts a structure on an invalid cell back on its original cell, hides
    /// its context UI (all unit slots in the district for a unit slot) and clears the selection and
    /// the destructible funnel.
    /// </summary>
    private void ClearSelectedStructure()
    {
        if (m_SelectedStructure != null)
        {
            if (m_MovingStructure)
            {
                StructureMoveFinished();
            }

            if (!IsStructureInValidPosition(m_SelectedStructure))
            {
                MoveStructure(m_SelectedStructure, m_MovedStructureOriginalLocation);
                District district = m_PlayerBase.Districts[m_SelectedStructure.DistrictID];
                district.PlaceStructure(m_SelectedStructure, m_SelectedStructure.GridPosition);
            }

            if (m_SelectedStructure.Definition.m_StructureType == GameData.EStructureType.UnitSlot)
            {
                District structureDistrict = m_PlayerBase.Districts[m_SelectedStructure.DistrictID];
                BaseEditorFunctions.HideContextUIOnAllUnitSlots(structureDistrict);
            }
            else
            {
                m_SelectedStructure.HideContextUI();
            }
            m_SelectedStructure = null;
            m_DestructiblePurchaseFunnel = null;
        }
    }

    /// <summary>
    /// Shows the district grid for the structure's display mode. The given structure is marked
    /// selected, and others sharing a non-Always mode are marked as not selected. Destructibles get
    /// their own variants.
    /// </summary>
    private void ShowBuildGrid(Structure a_Structure)
    {
        District.EDisplayMode mode = GetDisplayModeForStructureType(a_Structure.Definition.m_StructureType);
        District district = m_PlayerBase.Districts[a_Structure.DistrictID];
        district.ShowGridModel(mode);

        foreach (Structure structure in district.Structures)
        {
            StructureBuildGrid.EBuildgridType buildgridType = StructureBuildGrid.EBuildgridType.None;
            if (structure == a_Structure)
            {
                buildgridType = structure.Definition.m_StructureType == GameData.EStructureType.Destructible ? StructureBuildGrid.EBuildgridType.SelectedDestructible : StructureBuildGrid.EBuildgridType.Selected;
            }
            else if (mode != District.EDisplayMode.Always && GetDisplayModeForStructureType(structure.Definition.m_StructureType) == mode)
            {
                buildgridType = structure.Definition.m_StructureType == GameData.EStructureType.Destructible ? StructureBuildGrid.EBuildgridType.NotSelectedDestructible : StructureBuildGrid.EBuildgridType.NotSelected;
            }
            structure.SetBuildgrid(buildgridType);
        }

        AudioController.Play(m_ShowBuildGridAudioName);
    }

    /// <summary>
    /// Roadblocks use the road grid and turrets Always. Every other type uses the block grid.
    /// </summary>
    private District.EDisplayMode GetDisplayModeForStructureType(GameData.EStructureType a_StructureType)
    {
        District.EDisplayMode mode;
        switch (a_StructureType)
        {
            case GameData.EStructureType.Roadblock:
                mode = District.EDisplayMode.Road;
                break;
            case GameData.EStructureType.Turret:
                mode = District.EDisplayMode.Always;
                break;
            default:
                mode = District.EDisplayMode.Block;
                break;
        }
        return mode;
    }

    /// <summary>
    /// Hides the grid for this structure's display mode and clears build-grid marks on every
    /// structure in the district.
    /// </summary>
    private void HideBuildGrid(Structure a_Structure)
    {
        District district = m_PlayerBase.Districts[a_Structure.DistrictID];
        District.EDisplayMode mode = GetDisplayModeForStructureType(a_Structure.Definition.m_StructureType);
        district.HideGridModel(mode);

        foreach (Structure structure in district.Structures)
        {
            structure.SetBuildgrid(StructureBuildGrid.EBuildgridType.None);
        }
    }

    /// <summary>
    /// Only the as-cast decides: the result is null when a_Structure is not a T.
    /// </summary>
    private T GetValidStructureAs<T>(Structure a_Structure, GameData.EStructureType a_StructureType) where T : Structure
    {
        return a_Structure as T;
    }

    /// <summary>
    /// Each unit-slot button first restores any invalid placement, then acts on the selected
    /// structure as a unit slot.
    /// </summary>
    private void OnSetUnitButtonClicked()
    {
        FinaliseBaseEditorActions();
        StructureUnitSlot unitSlotStructure = GetValidStructureAs<StructureUnitSlot>(m_SelectedStructure, GameData.EStructureType.UnitSlot);
        ShowUnitSelectScreen(unitSlotStructure);
    }

    /// <summary>
    /// Moves the slot's unit to the arsenal, shows an empty slot context and queues a lazy base
    /// change.
    /// </summary>
    private void OnRemoveUnitButtonClicked()
    {
        FinaliseBaseEditorActions();
        StructureUnitSlot unitSlotStructure = GetValidStructureAs<StructureUnitSlot>(m_SelectedStructure, GameData.EStructureType.UnitSlot);
        ClearUnitSlot(unitSlotStructure.UnitSlot);

        bool isMandatoryUnitSlot = BaseEditorFunctions.IsMandatoryUnitSlot(unitSlotStructure.UnitSlot.SlotID);
        BaseEditorHudScreen hud = m_BaseEditorMenu.GetScreen<BaseEditorHudScreen>();
        hud.ShowUnitSlotContext(isMandatoryUnitSlot, null);

        BaseChanged();
    }

    private void OnEvolveUnitButtonClicked()
    {
        FinaliseBaseEditorActions();
        StructureUnitSlot unitSlotStructure = GetValidStructureAs<StructureUnitSlot>(m_SelectedStructure, GameData.EStructureType.UnitSlot);
        ShowEvolutionScreen(unitSlotStructure.UnitSlot);
    }

    private void OnFuseUnitButtonClicked()
    {
        FinaliseBaseEditorActions();
        StructureUnitSlot unitSlotStructure = GetValidStructureAs<StructureUnitSlot>(m_SelectedStructure, GameData.EStructureType.UnitSlot);
        ShowFusionScreen(unitSlotStructure.UnitSlot);
    }

    /// <summary>
    /// Opens the build chooser for the currently selected district.
    /// </summary>
    private void AddStructureButtonClicked(GameObject a_Button)
    {
        FinaliseBaseEditorActions();
        ShowStructureSelectScreen(m_PlayerBase.Districts[m_SelectedDistrictID]);
    }

    /// <summary>
    /// Copies the funnel before DeselectStructure clears it. It then locks input, previews the
    /// cost, records analytics, updates m_PlayerData and credits, and removes the destructible's
    /// view. The required update with a null structure leads to OnStructureDestroyed.
    /// </summary>
    private void DestroySelectedDestructible()
    {
        StructureDestructible destructible = m_SelectedStructure as StructureDestructible;
        AnalyticsPurchaseFunnel purchaseFunnel = m_DestructiblePurchaseFunnel;
        DeselectStructure();
        LockUserInput(false);

        AllowPlayerInfoAutoSync(false);
        m_ManualPlayerInfoBar.SyncToPlayer();

        Dictionary<string, string> analyticsParams;

        int cost = destructible.Definition.GetCostForDistrict(destructible.DistrictID);

        analyticsParams = AnalyticsUtils.CreateEconParameters(EAnalyticsEconType.Spend, "base", "destroy_destructible");
        analyticsParams.Add("district_id", destructible.DistrictID.ToString());
        AnalyticsUtils.AddSteelSpendParameters(analyticsParams, cost);
        AnalyticsManager.Get().TrackEcon(analyticsParams);

        ShowCostSpending(cost);

        TestCreditValueInSync();
        m_PlayerData.DestroyDestructible(destructible.DistrictID, destructible.Placement.Index, destructible.Definition);
        m_Credits.SubmitValue(m_PlayerData.m_Credits); 
        District district = m_PlayerBase.Districts[destructible.DistrictID];
        district.DestroyDestructible(destructible);

        RequiredUpdateBase(null, purchaseFunnel);
    }

    /// <summary>
    /// Destroys at once when credits alone cover the cost. Otherwise it tracks a purchase attempt
    /// and opens the spend-hard-currency flow, with DestroySelectedDestructible as the confirm
    /// action.
    /// </summary>
    private void DestroyDestructibleClicked(GameObject a_Button)
    {
        StructureDestructible destructible = m_SelectedStructure as StructureDestructible;

        int cost = m_SelectedStructure.Definition.GetCostForDistrict(m_SelectedStructure.DistrictID);
        if (Player.Get().CanAffordWithCredits(cost))
        {
            DestroySelectedDestructible();
        }
        else
        {
            // A funnel is reused across retries and only replaced after one has completed.
            if (m_DestructiblePurchaseFunnel == null || m_DestructiblePurchaseFunnel.IsCompleted)
            {
                m_DestructiblePurchaseFunnel = new AnalyticsPurchaseFunnel(AnalyticsPurchaseFunnel.ESource.Destroy_Destructible);
            }

            int creditToSpend, coinsToSpend;
            int playerCoinsApplied;

            int playerCredits = Player.Get().Credits;
            int playerCoins = Player.Get().Coins;
            CurrencyHelpers.CalculatePaymentCurrency(playerCredits, playerCoins, cost, out creditToSpend, out coinsToSpend, out playerCoinsApplied);

            m_DestructiblePurchaseFunnel.SetItemID("steel", (int)playerCoinsApplied);
            m_DestructiblePurchaseFunnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Try_Spend);

            SpendHCPopup.SetDestructibleIcon();

            UICommon.ShowSpendHardCurrencyPopup( m_DestructiblePurchaseFunnel, 
                                                SpendHCPopup,
                                                BuyHCPopup,
                                                cost, 
                                                DestroySelectedDestructible,
                                                null,
                                                a_OnCancel: () =>
                                                {
                                                    m_DestructiblePurchaseFunnel.MarkCancel();
                                                });
        }
    }

    private void CollectButtonClicked(GameObject a_Button)
    {
        CollectGeneratedSteel(m_SelectedStructure);
    }

    /// <summary>
    /// Looks up the next level's definition and its cost in this district, works out the hard
    /// currency the player would apply, and opens the upgrade screen with UpgradeSelectedStructure
    /// as its confirm.
    /// </summary>
    private void UpgradeSelectedButtonClicked(GameObject a_Button)
    {
        GameData.StructureDefinition currentDefinition = m_SelectedStructure.Definition;
        GameData.StructureDefinition upgradeDefinition;
        bool result = GameData.FindStructureDefinition(currentDefinition.m_StructureType, currentDefinition.m_Level + 1, out upgradeDefinition);

        int districtID = m_SelectedStructure.DistrictID;
        int cost = upgradeDefinition.GetCostForDistrict(districtID);

        int creditToSpend, coinsToSpend;
        int playerCoinsApplied;
        CurrencyHelpers.CalculatePaymentCurrency(Player.Get().Credits, Player.Get().Coins, cost, out creditToSpend, out coinsToSpend, out playerCoinsApplied);

        UpgradeStructureScreen upgradeStructureScreen = m_BaseEditorMenu.GetScreen<UpgradeStructureScreen>();
        upgradeStructureScreen.SetUpgradeInfo(currentDefinition, upgradeDefinition, UpgradeSelectedStructure, playerCoinsApplied, districtID);
        m_BaseEditorMenu.GoToScreen(upgradeStructureScreen);
    }

    /// <summary>
    /// HQ and base buttons restore any invalid placement before switching modes.
    /// </summary>
    private void OnHQButtonClicked(GameObject a_Button)
    {
        FinaliseBaseEditorActions();
        SwitchToMode(BaseEditorHudScreen.EBaseMode.HQEditor, false);
    }

    private void OnGotoBaseButtonListener(GameObject a_Button)
    {
        FinaliseBaseEditorActions();
        SwitchToMode(BaseEditorHudScreen.EBaseMode.BaseEditor, false);
    }

    private void OnAttackButtonClicked(GameObject a_Button)
    {
        FinaliseBaseEditorActions();
        m_BaseEditorMenu.GoToScreen<SelectAttackModeScreen>();
    }

    private void OnManageButtonClicked(GameObject a_Button)
    {
        FinaliseBaseEditorActions();
        m_BaseEditorMenu.GoToScreen<ManagePlayerScreen>();
    }

    private void OnShopButtonClicked(GameObject a_Button)
    {
        FinaliseBaseEditorActions();
        ShopScreen shopScreen = m_BaseEditorMenu.GetScreen<ShopScreen>();
        shopScreen.OpenShopScreen(AnalyticsPurchaseFunnel.ESource.HQ, 0, true);
        m_BaseEditorMenu.GoToScreen<ShopScreen>();
    }

    private void OnNewsButtonClicked(GameObject a_Button)
    {
        FinaliseBaseEditorActions();
        m_HUD.NewsButtonClicked();
    }

    /// <summary>
    /// Opens the challenges screen on the daily category without first restoring placement.
    /// </summary>
    private void OnChallengesButtonClicked(GameObject a_Button)
    {
      ChallengesScreen challengesScreen = m_BaseEditorMenu.GetScreen<ChallengesScreen>();
      challengesScreen.OpenChallengesScreen(EChallengeCategory.Daily);
    }

    private void UpgradeSelectedStructure(AnalyticsPurchaseFunnel a_PurchaseFunnel)
    {
        StartCoroutine(UpgradeStructure(m_SelectedStructure, a_PurchaseFunnel));
    }

    /// <summary>
    /// Detaches the old model so it outlives the structure swap, then swaps in the upgraded
    /// structure. The old model is handed to the upgrade animation. When that ends, m_PlayerData is
    /// upgraded, credits are submitted and the required update runs.
    /// </summary>
    IEnumerator UpgradeStructure(Structure a_Structure, AnalyticsPurchaseFunnel a_PurchaseFunnel)
    {
        LockUserInput(false);

        District currentDistrict = m_PlayerBase.Districts[a_Structure.DistrictID];
        Structure structureToUpgrade = a_Structure;
        GameObject structureToUpgradeModel = structureToUpgrade.Model;
        structureToUpgradeModel.transform.parent = null;
        Structure upgradedStructure = null;

        DeselectStructure();

        StructurePlacement upgradedStructurePlacement = m_PlayerData.GetStructurePlacementForUpgrade(currentDistrict.ID, structureToUpgrade.Placement.m_StructureID);

        yield return StartCoroutine(currentDistrict.UpgradeStructure(structureToUpgrade, upgradedStructurePlacement, (Structure a_UpgradedStructure) =>
        {
            upgradedStructure = a_UpgradedStructure;
        }));

        AllowPlayerInfoAutoSync(false);
        m_ManualPlayerInfoBar.SyncToPlayer();

        int cost = GameData.GetCostForUpgrade(currentDistrict.ID, structureToUpgrade.Placement);
        Dictionary<string, string> analyticsParams = AnalyticsUtils.CreateEconParameters(EAnalyticsEconType.Spend, "base", "build_structure");
        AnalyticsUtils.AddSteelSpendParameters(analyticsParams, cost);

        ShowCostSpending(cost);

        upgradedStructure.ShowUpgradeAnimations(structureToUpgradeModel, () =>
        {
          TestCreditValueInSync();
          m_PlayerData.UpgradeStructure(currentDistrict.ID, structureToUpgrade.Placement);
          m_Credits.SubmitValue(m_PlayerData.m_Credits);

          analyticsParams.Add("structure_type", upgradedStructure.Definition.m_StructureType.ToString());
          analyticsParams.Add("structure_level", upgradedStructure.Definition.m_Level.ToString());
          analyticsParams.Add("district_id", upgradedStructure.DistrictID.ToString());
          AnalyticsManager.Get().TrackEcon(analyticsParams);
          RequiredUpdateBase(upgradedStructure, a_PurchaseFunnel);
        });
    }

    #endregion context ui

    #region Unit & Structure Management

    /// <summary>
    /// Clears the slot's unit model and hides its context UI.
    /// </summary>
    private void ClearUnitModel(int a_UnitSlotID)
    {
        StructureUnitSlot unitSlot = m_PlayerBase.GetStructureUnitSlot(a_UnitSlotID);
        unitSlot.UnitSlot.ClearUnitModel();
        unitSlot.HideContextUI();
    }

    /// <summary>
    /// Moves the slot's unit to the arsenal in m_PlayerData, then clears the model.
    /// </summary>
    private void ClearUnitSlot(UnitSlot a_UnitSlot)
    {
        int unitSlotID = a_UnitSlot.SlotID;
        m_PlayerData.MoveUnitToArsenal(a_UnitSlot.SlotID);
        ClearUnitModel(unitSlotID);
    }

    #endregion Unit & Structure Management

    #region HQ upgradation

    /// <summary>
    /// Adds a turret to the HQ with Index equal to the new level and plays its animation. It then
    /// plays the level's HQ animation at the HQ socket and swaps the HQ model once the first
    /// animation state passes m_HeadQuarterModelSwapTime. The animation instance is destroyed when
    /// it stops playing.
    /// </summary>
    private IEnumerator UpgradeHeadquarters(int a_NewLevel)
    {
        //Add new turret
        DistrictData hqDistrictData = m_PlayerData.m_Districts[0];
        District hqDistrict = m_PlayerBase.HQDistrict;
        hqDistrictData.GetStructureCount(GameData.EStructureType.Turret);

        StructurePlacement structure = new StructurePlacement(GameData.EStructureType.Turret);
        structure.Index = a_NewLevel;
        Structure newTurret = null;
        yield return StartCoroutine(hqDistrict.AddStructure(structure, PlayerBase.EUsage.EditorMode, (Structure a_Structure) =>
        {
          newTurret = a_Structure;
        }));

        newTurret.ShowUpgradeAnimations(null, null);

        //Now we have the right number of turrets, animate model swapping etc.
        GameObject hqAnimationPrefab = m_HeadQuarterUpgradingPrefabs[a_NewLevel - 1];
        GameObject hqAnimInstance = (GameObject)Instantiate(hqAnimationPrefab);
        hqAnimInstance.transform.parent = m_PlayerBase.HQSocket;
        hqAnimInstance.transform.localPosition = Vector3.zero;
        hqAnimInstance.transform.localScale = Vector3.one;
        hqAnimInstance.transform.localRotation = Quaternion.identity;

        Animation hqAnimation = hqAnimInstance.GetComponentInChildren<Animation>();
        
        // Only the first animation state is watched; the break leaves after it.
        foreach (AnimationState animState in hqAnimation)
        {
            while (animState.time < m_HeadQuarterModelSwapTime)
            {
                yield return null;
            }
            break;
        }

        m_PlayerBase.UpdateHeadquarters(a_NewLevel);
        
        while (hqAnimation.isPlaying)
        {
            yield return null;
        }
        Destroy(hqAnimInstance);
    }
    #endregion HQ upgradation

    #region Update

    /// <summary>
    /// Queues a lazy update and tries it at once. If the attempt is refused, Update keeps retrying.
    /// </summary>
    private void BaseChanged()
    {
        m_OutstandingChanges = true;
        TryUpdateBase();
    }

    /// <summary>
    /// Sends an update only when no structure is stuck on an invalid cell, no non-critical query is
    /// pending and more than 30 seconds have passed. With the last update at 100 seconds, a try at
    /// 125 waits and one at 131 sends.
    /// </summary>
    private void TryUpdateBase()
    {
        bool sensibleTimingToUpdate = m_SelectedStructure == null || IsStructureInValidPosition(m_SelectedStructure);

        bool doUpdate = sensibleTimingToUpdate && !m_WaitingForQueryResponse && VGTime.realtimeSinceStartup - m_LastPeriodicUpdateTime > m_MinTimeBetweenPeriodicUpdates;

        if (doUpdate)
        {
            NonCriticalUpdateBase();
        }
    }

    /// <summary>
    /// The pending steel collections are removed right after the request is issued, not in the
    /// callback. A false result from UpdateBase means the call completed synchronously, so the wait
    /// flag is cleared here. The async callback also releases any receiver parked by
    /// WaitForBaseUpdate.
    /// </summary>
    private void NonCriticalUpdateBase()
    {
        m_WaitingForQueryResponse = true;

        m_LastPeriodicUpdateTime = VGTime.realtimeSinceStartup;
        m_OutstandingChanges = false;

        Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> steelCollectionData = m_PlayerData.GetUnprocessedSteelCollections();
        bool asynchQuery  = Player.Get().UpdateBase(m_PlayerData, steelCollectionData, (List<ChallengeProgress> a_NewlyCompletedChallenges) =>
                                                                                        {
                                                                                          m_WaitingForQueryResponse = false;
                                                                                          OnWaitForBaseUpdateDone();
                                                                                        });

        m_PlayerData.RemoveProcessedSteelCollections(steelCollectionData);

        if(!asynchQuery)
        {
          m_WaitingForQueryResponse = false;
        }
    }

    /// <summary>
    /// Captures rank and XP before the request, then sends data and steel behind a waiting screen.
    /// The reply is passed on as build/upgrade completion when a structure is given and as
    /// destruction otherwise. Energy auto-sync is restored at once only when the rank did not
    /// change; a rank-up restores it at the end of its coin animation.
    /// </summary>
    private void RequiredUpdateBase(Structure a_ModifiedStructure, AnalyticsPurchaseFunnel a_PurchaseFunnel)
    {
        int oldXP = Player.Get().Experience;
        int oldRank = Player.Get().Rank;

        //Don't worry about periodic update; we've just done a required one.
        m_LastPeriodicUpdateTime = VGTime.realtimeSinceStartup;
        m_OutstandingChanges = false;

        m_ManualPlayerInfoBar.PlayerInfoBar.SetAutoSyncEnergy(false);

        Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> processedSteelCollections = m_PlayerData.GetUnprocessedSteelCollections();

        ShowWaitingScreen();

        Player.Get().RequiredUpdateBase(m_PlayerData, processedSteelCollections, true, (RankUpData a_RankUpData, DateTime? a_GenerationStartTime, List<ChallengeProgress> a_NewlyCompletedChallenges) =>
        {
          HideWaitingScreen();

          if (a_PurchaseFunnel != null)
          {
            a_PurchaseFunnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Complete_Purchase);
          }

          m_PlayerData.RemoveProcessedSteelCollections(processedSteelCollections);

          if (oldRank == a_RankUpData.NewRank)
          {
            m_ManualPlayerInfoBar.PlayerInfoBar.SetAutoSyncEnergy(true);
          }

          if (a_ModifiedStructure != null)
          {
            OnStructureBuildOrUpgradeCompleted(a_ModifiedStructure, a_GenerationStartTime, oldRank, a_RankUpData.NewRank, oldXP, a_RankUpData.NewXP, a_RankUpData.RewardGold, a_NewlyCompletedChallenges);
          }
          else
          {
            OnStructureDestroyed(oldRank, a_RankUpData.NewRank, oldXP, a_RankUpData.NewXP, a_RankUpData.RewardGold, a_NewlyCompletedChallenges);
          }
        });
    }

    /// <summary>
    /// Sends a copy of the working data and a cloned district, so m_PlayerData does not gain the
    /// district until the animations finish.
    /// </summary>
    private void DoUnlockDistrictQuery(DistrictData a_UnlockedDistrict, Action<RankUpData, List<ChallengeProgress>> a_OnQueryFinished)
    {
        PlayerData localCopyOfPlayerData = new PlayerData(m_PlayerData);

        m_OutstandingChanges = false;

        int oldRank = Player.Get().Rank;

        m_ManualPlayerInfoBar.PlayerInfoBar.SetAutoSyncEnergy(false);

        Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> processedSteelCollections = m_PlayerData.GetUnprocessedSteelCollections();

        ShowWaitingScreen();

        DistrictData clonedDistrict = new DistrictData(a_UnlockedDistrict);
        Player.Get().UnlockDistrict(localCopyOfPlayerData, processedSteelCollections, clonedDistrict, (RankUpData a_rankUpData, List<ChallengeProgress> a_NewlyCompletedChallenges) =>
        {
          HideWaitingScreen();

          m_PlayerData.RemoveProcessedSteelCollections(processedSteelCollections);

          if (oldRank == a_rankUpData.NewRank)
          {
            m_ManualPlayerInfoBar.PlayerInfoBar.SetAutoSyncEnergy(true);
          }

          //player data will add district when district animations are done
          a_OnQueryFinished(a_rankUpData, a_NewlyCompletedChallenges);
        });

        //Don't worry about periodic update; we've just done a required one.
        m_LastPeriodicUpdateTime = VGTime.realtimeSinceStartup;
    }

    /// <summary>
    /// Gives a caller-built query the working data and the pending collections. The a_Success
    /// callback removes those collections once the query has succeeded.
    /// </summary>
    private void QueueRequiredBaseUpdateQuery(BaseUpdate.BaseUpdateQueryDelegate a_Query)
    {
        //Don't worry about periodic update; we've just done a required one.
        m_LastPeriodicUpdateTime = VGTime.realtimeSinceStartup;
        m_OutstandingChanges = false;

        Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> processedSteelCollections = m_PlayerData.GetUnprocessedSteelCollections();
        a_Query(m_PlayerData, processedSteelCollections, () =>
        {
          m_PlayerData.RemoveProcessedSteelCollections(processedSteelCollections);
        });
    }

    /// <summary>
    /// Adapter for screens that do not care about completed challenges.
    /// </summary>
    private void WaitForBaseUpdate(Action a_Receiver)
    {
        WaitForBaseUpdate((List<ChallengeProgress> a_NewlyCompletedChallenges) => { a_Receiver(); });
    }

    /// <summary>
    /// Flushes the base behind a waiting screen and calls a_Receiver with the completed challenges.
    /// A synchronous result waits for any in-flight non-critical query by parking the receiver;
    /// with none, it finishes at once with null challenges.
    /// </summary>
    private void WaitForBaseUpdate(Action<List<ChallengeProgress>> a_Receiver)
    {
        ShowWaitingScreen();

        //Don't worry about periodic update; we've just done a required one.
        m_LastPeriodicUpdateTime = VGTime.realtimeSinceStartup;
        m_OutstandingChanges = false;

        Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> processedSteelCollections = m_PlayerData.GetUnprocessedSteelCollections();

        bool asynchQuery = Player.Get().RequiredUpdateBase(m_PlayerData, processedSteelCollections, false, (RankUpData a_RankUpData, DateTime? a_GenerationStartTime, List<ChallengeProgress> a_NewlyCompletedChallenges) =>
        {
          m_PlayerData.RemoveProcessedSteelCollections(processedSteelCollections);

          HideWaitingScreen();

          a_Receiver(a_NewlyCompletedChallenges);
        });

        if(!asynchQuery)
        {
          if(m_WaitingForQueryResponse)
          {
            m_WaitingForBaseUpdateReceiver = a_Receiver;
          }
          else
          {
            HandleWaitForBaseUpdateDone(a_Receiver);
          }
        }
    }

    private void OnWaitForBaseUpdateDone()
    {
      if(m_WaitingForBaseUpdateReceiver != null)
      {
        HandleWaitForBaseUpdateDone(m_WaitingForBaseUpdateReceiver);
        m_WaitingForBaseUpdateReceiver = null;
      }
    }

    /// <summary>
    /// Hides the waiting screen and calls the receiver with no challenge list.
    /// </summary>
    private void HandleWaitForBaseUpdateDone(Action<List<ChallengeProgress>> a_Receiver)
    {
      HideWaitingScreen();
      a_Receiver(null);
    }

    private void ShowWaitingScreen()
    {
      PopupManager.Get().ShowWaitingScreen();
    }

    private void HideWaitingScreen()
    {
      PopupManager.Get().HideWaitingScreen();
    }

    /// <summary>
    /// On pause, pending changes are sent at once, ignoring the timer, unless a query is already in
    /// flight.
    /// </summary>
    private void OnApplicationPause(bool a_Paused)
    {
        if (a_Paused && m_OutstandingChanges && !m_WaitingForQueryResponse)
        {
            NonCriticalUpdateBase();
        }
    }
    #endregion Update

    #region UserInput
    /// <summary>
    /// Turns off camera and touch input and sets HUD visibility. Every caller here passes false, so
    /// the HUD is hidden.
    /// </summary>
    private void LockUserInput(bool a_HudVisible)
    {
        m_CameraController.IsCameraInputEnabled = false;
        m_InputManager.SetEnabled(false);
        m_HUD.SetVisibility(a_HudVisible);
    }

    private void UnlockUserInput()
    {
        m_CameraController.IsCameraInputEnabled = true;
        m_InputManager.SetEnabled(true);
        m_HUD.SetVisibility(true);
    }

    /// <summary>
    /// Returns true if it handled the back press. In the base editor it goes back to the HQ. In HQ
    /// mode it opens the quit popup, provided the relevant HUD button can be pressed.
    /// </summary>
    private bool OnBackPressed()
    {
      if (m_BaseEditorTargetMode == BaseEditorHudScreen.EBaseMode.BaseEditor && UICommon.IsButtonPressable(m_HUD.HQButtonListener.gameObject))
      {
        OnHQButtonClicked(m_HUD.HQButtonListener.gameObject);
        return true;
      }
      else if (m_BaseEditorTargetMode == BaseEditorHudScreen.EBaseMode.HQEditor && UICommon.IsButtonPressable(m_HUD.GoToBaseButtonListener.gameObject))
      {
        PopupManager.Get().QuitPopup.Activate();
        return true;
      }
      return false;
    }

    #endregion UserInput

    #region Tutorial EndPoints

    /// <summary>
    /// Set for the length of a tutorial mode switch, during which SelectStructure does nothing.
    /// </summary>
    bool m_IsTutorial = false;
    /// <summary>
    /// Remembers the zoom request across a tutorial mode switch.
    /// </summary>
    bool m_ZoomInOnFoundry = false;

    public Structure TutorialSelectedStructure()
    {
      return m_SelectedStructure;
    }

    /// <summary>
    /// Selects the structure's district first, so the grid highlight and title match the structure.
    /// </summary>
    public void TutorialSelectStructure(Structure a_Structure)
    {
      SelectDistrict(a_Structure.DistrictID);
      SelectStructure(a_Structure);
    }

    public void TutorialSelectCaptain()
    {
      int slotID = BaseEditorFunctions.GetUnitSlotForCaptain();
      StructureUnitSlot unitSlotStructure = m_PlayerBase.GetStructureUnitSlot(slotID);
      SelectStructure(unitSlotStructure);
    }

    public void TutorialDeselectCaptain()
    {
      DeselectStructure();
    }

    public void TutorialSetPinch(bool a_Enabled)
    {
      m_InputManager.EnablePinch = a_Enabled;
    }

    /// <summary>
    /// Outside the base editor it switches mode first and is called again from
    /// TutorialOnSwitchedMode. In the base editor it tweens either to the foundry zoom point or to
    /// district 1, raising OnTutorialTweenDone when done.
    /// </summary>
    public void TutorialFocusDistrict01(bool a_ZoomInOnFoundry)
    {
      if(m_BaseEditorMode != BaseEditorHudScreen.EBaseMode.BaseEditor)
      {
        m_ZoomInOnFoundry = a_ZoomInOnFoundry;
        TutorialSwitchMode(BaseEditorHudScreen.EBaseMode.BaseEditor);
      }
      else if(a_ZoomInOnFoundry)
      {
        m_CameraController.TweenTo(TutorialUtils.FoundryZoomPosition(), OnTutorialTweenDone);
      }
      else
      {
        m_CameraController.TweenToLookAt(m_PlayerBase.Districts[1].DistrictCenter, true, OnTutorialTweenDone);
      }
    }

    /// <summary>
    /// Subscribes a one-time handler before switching, so the tutorial resumes after the camera
    /// work finishes.
    /// </summary>
    public void TutorialSwitchMode(BaseEditorHudScreen.EBaseMode a_Mode)
    {
      m_IsTutorial = true;
      OnSwitchedMode += TutorialOnSwitchedMode;
      SwitchToMode(a_Mode, false);
    }

    /// <summary>
    /// Unsubscribes itself and clears the tutorial flag. If the base editor was reached, it resumes
    /// the focus step with the stored zoom choice.
    /// </summary>
    private void TutorialOnSwitchedMode()
    {
      m_IsTutorial = false;
      OnSwitchedMode -= TutorialOnSwitchedMode;
      if(m_BaseEditorMode == BaseEditorHudScreen.EBaseMode.BaseEditor)
      {
        TutorialFocusDistrict01(m_ZoomInOnFoundry);
        m_ZoomInOnFoundry = false;
      }
    }

    public BaseEditorHudScreen TutorialGetHud()
    {
      return m_HUD;
    }

    /// <summary>
    /// Flushes the base immediately and shows any challenge popups the result contains.
    /// </summary>
    public void TutorialForceBaseUpdate()
    {
      WaitForBaseUpdate( (List<ChallengeProgress> a_NewlyCompletedChallenges) => {
        Popups.ShowChallengeCompletePopups(a_NewlyCompletedChallenges); });
    }
    #endregion Tutorial EndPoints

    /// <summary>
    /// Manual wrapper over the real info bar, created in Start. It shows previews and rank-up
    /// animation values while auto-sync is off.
    /// </summary>
    private ManualPlayerInfoBar m_ManualPlayerInfoBar;
    /// <summary>
    /// true while AllowPlayerInfoAutoSync(false) is in effect, which stops RefreshPlayerInfoBar
    /// from writing live values.
    /// </summary>
    private bool m_ManualPlayerInfoBarControl = false;
}
