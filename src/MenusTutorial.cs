/*
 * Runs the menu tutorial as a sequence of steps, reading the index inherited from TutorialManager
 * as EMenusTutorialStep, so the inspector's step array must follow the enum's order.
 * StartTutorial(BaseEditor, MenuBase) stores the editor and menu that the steps use to reach the
 * HUD and screens, so that overload is the one to call. Each StartStep lets the base class show
 * the step's popups, then either skips a stage the player already finished by calling
 * EndStep(true), or locks HUD buttons and subscribes to editor or screen events. Those callbacks
 * record finished stages with Player and call StartStep to move on. EndStep and OnHighlightClicked
 * add per-step actions when popups close or a highlight is tapped.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenusTutorial : TutorialManager
{
    private BaseEditor m_BaseEditor = null;
    private MenuBase m_MenuBase = null;
    private FusionScreen m_FusionScreen = null;
    private DistrictUnlocker m_DistrictUnlocker = null;
    /// <summary>
    /// Challenges reported as completed when the name is entered; held until Outro's EndStep shows
    /// them, then cleared so they are shown once.
    /// </summary>
    private List<ChallengeProgress> m_CompletedChallenges = null;

    /// <summary>
    /// Values double as step indices: GoToFuse is 0, Fusion 1, and so on up to Outro at 10.
    /// </summary>
    private enum EMenusTutorialStep
    {
        GoToFuse,
        Fusion,
        FusionDone,
        Fuel,

        BaseEditor,
        District01,
        Foundry,
        Collecting,

        PvPBriefing,
        EnterName,
        Outro
    }

    //Methods:
    //---------------------------------------------------------------------
    public void StartTutorial(BaseEditor a_BaseEditor, MenuBase a_BaseEditorMenu)
    {
        m_BaseEditor = a_BaseEditor;
        m_MenuBase = a_BaseEditorMenu;
        m_FusionScreen = m_MenuBase.GetScreen<FusionScreen>();
        // Pinch stays off for the tutorial and is turned back on only in Outro's EndStep.
        m_BaseEditor.TutorialSetPinch(false);

        StartTutorial();
    }

    protected override void StartStep()
    {
        // The base call increments m_CurrentStepIndex and shows the step's first popup, so the
        // switch below acts on the new step; the bounds check covers the call that runs past the
        // last step.
        base.StartStep();

        if (m_CurrentStepIndex < m_TotalSteps)
        {
            EMenusTutorialStep menusTutorialStep = (EMenusTutorialStep)m_CurrentStepIndex;

            switch (menusTutorialStep)
            {
                case EMenusTutorialStep.GoToFuse:
                    // EndStep(true) on a finished stage hides the step and starts the next one at
                    // once, so a returning player passes through finished stages in a chain of
                    // nested StartStep calls.
                    if (Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.Fusion))
                    {
                        EndStep(true);
                    }
                    else
                    {
                        // The four HQ flags change per step: Fuel and PvPBriefing pass false
                        // first, District01 false second, and Outro's EndStep sets all four to
                        // false.
                        m_BaseEditor.TutorialGetHud().TutorialDisableHQButtons(true, true, true, true);
                    }
                    break;

                case EMenusTutorialStep.Fusion:
                    if (Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.Fusion))
                    {
                        EndStep(true);
                    }
                    else
                    {
                        // Fusion credits are topped up only below 150; for example, 90 credits
                        // triggers the top-up, while 150 does not.
                        if (Player.Get().Data.m_Credits < 150)
                            Player.Get().TutorialSetFusionCredits();

                        // The popup being shown starts FusionDone, and closing the results records
                        // Fusion and starts the step after it; each handler unsubscribes itself,
                        // so each fires once per subscription.
                        m_FusionScreen.IsTutorial = true;
                        m_FusionScreen.TutorialDisableButtons(true, false);
                        m_FusionScreen.OnFusionPopupShown += OnFusionPopupShown;
                        m_FusionScreen.OnFusionResultsClosed += OnFusionResultClose;
                    }
                    break;
                case EMenusTutorialStep.FusionDone:
                    // Reached from OnFusionPopupShown before Fusion is recorded, so this normally
                    // stays on FusionDone and skips only when the stage was finished earlier.
                    if (Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.Fusion))
                    {
                        EndStep(true);
                    }
                    break;

                case EMenusTutorialStep.Fuel:
                    if (Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.Fuel))
                    {
                        EndStep(true);
                    }
                    else
                    {
                        // Undoes the captain selection made by GoToFuse's first highlight tap.
                        m_BaseEditor.TutorialDeselectCaptain();
                        m_BaseEditor.TutorialGetHud().TutorialDisableHQButtons(false, true, true, true);
                    }
                    break;

                case EMenusTutorialStep.Foundry:
                    if (Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.Foundry))
                    {
                        EndStep(true);
                    }
                    else
                    {
                        // The popup is hidden until the District01 focus tween ends and
                        // OnBuildFoundryTweenDone shows it again; HidePopup does not fire the
                        // close callback, so the step stays open meanwhile.
                        m_BaseEditor.OnTutorialTweenDone += OnBuildFoundryTweenDone;
                        m_BaseEditor.TutorialFocusDistrict01(false);
                        m_BaseEditor.TutorialGetHud().TutorialDisableBaseButtons(false, true);
                        HidePopup();
                    }
                    break;

                case EMenusTutorialStep.Collecting:
                    if (Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.Collecting))
                    {
                        EndStep(true);
                    }
                    else
                    {
                        // The mode switch reapplies the base button lock, and the end of the focus
                        // tween selects a silo if nothing is selected and shows the hidden popup
                        // again.
                        m_BaseEditor.OnSwitchedMode += OnCollectSwitchModeDone;
                        m_BaseEditor.OnTutorialTweenDone += OnCollectTweenDone;
                        m_BaseEditor.TutorialFocusDistrict01(true);
                        m_BaseEditor.TutorialGetHud().TutorialDisableBaseButtons(true, true);
                        m_BaseEditor.TutorialGetHud().TutorialDisableStructureButtons(true, true);
                        HidePopup();
                    }
                    break;

                case EMenusTutorialStep.BaseEditor:
                case EMenusTutorialStep.District01:
                    // BaseEditor and District01 share this check, so a recorded District01 stage
                    // skips both.
                    if (Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.District01))
                    {
                        EndStep(true);
                    }
                    else
                    {
                        m_BaseEditor.TutorialGetHud().TutorialDisableHQButtons(true, false, true, true);
                        m_BaseEditor.TutorialGetHud().TutorialDisableBaseButtons(true, true);
                    }
                    break;

                case EMenusTutorialStep.PvPBriefing:
                    if (Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.PvPBriefing))
                    {
                        EndStep(true);
                    }
                    else
                    {
                        m_BaseEditor.TutorialDeselectCaptain();
                        // The opponent is set on the mission screen here; the popup stays hidden
                        // until the HQ HUD reports it is shown.
                        m_MenuBase.GetScreen<MissionScreen>().TutorialSetOpponent();

                        BaseEditorHudScreen hud = m_BaseEditor.TutorialGetHud();
                        hud.TutorialDisableHQButtons(false, true, true, true);
                        HidePopup();
                        hud.OnHQHudShown += OnHQHudShown;
                    }
                    break;

                case EMenusTutorialStep.EnterName:
                    // EnterName skips on the Outro stage, not on a stage of its own.
                    if (Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.Outro))
                    {
                        EndStep(true);
                    }
                    else
                    {
                        m_BaseEditor.TutorialGetHud().TutorialDisableNewsButton(true);
                        m_BaseEditor.TutorialGetHud().TutorialDisableChallengesButton(true);
                    }
                    break;

                // Outro's work happens in EndStep once its popups close.
                case EMenusTutorialStep.Outro:
                    break;

                default:
                    break;
            }
        }
    }

    protected override void EndStep(bool a_SkipStep)
    {
        // The switch runs only without a skip, since a skipping base call has already started the
        // next step and moved m_CurrentStepIndex on. If this was the last step the base destroys
        // the object, but Unity defers that to the end of the frame, so the code below still runs.
        base.EndStep(a_SkipStep);
        if (!a_SkipStep)
        {
            EMenusTutorialStep menusTutorialStep = (EMenusTutorialStep)m_CurrentStepIndex;

            switch (menusTutorialStep)
            {
                case EMenusTutorialStep.GoToFuse:
                    // As soon as GoToFuse's popups close, Fusion is started here directly.
                    StartStep();
                    break;

                case EMenusTutorialStep.FusionDone:
                    // Closes the reward popup when FusionDone's popups are done.
                    PopupManager.Get().RewardPopup.TutorialCloseRewardPopup();
                    break;

                case EMenusTutorialStep.BaseEditor:
                    // BaseEditor's highlight tap is not forwarded (see OnHighlightClicked); the
                    // editor focuses District01 here instead, with the blocker turned back on
                    // after the base call turned it off.
                    EnableBlocker();
                    m_BaseEditor.TutorialFocusDistrict01(false);
                    break;

                case EMenusTutorialStep.Foundry:
                    EnableBlocker();
                    // Foundry is recorded only when the editor reports a built structure, in
                    // OnStructureBuild.
                    m_BaseEditor.OnStructureBuild += OnStructureBuild;
                    break;

                case EMenusTutorialStep.Collecting:
                    EnableBlocker();
                    // Collecting is recorded, then the tutorial waits for the silo's collect
                    // animation; the selected structure must carry a StructureSilo, such as the
                    // one OnCollectTweenDone picks.
                    m_BaseEditor.TutorialForceBaseUpdate();
                    Player.Get().CompleteTutorialStage(Player.ETutorialStages.Collecting);

                    StructureSilo silo = m_BaseEditor.TutorialSelectedStructure().GetComponent<StructureSilo>();
                    silo.SteelGeneratorVisuals.OnCollectAnimationDone += OnCollectAnimationDone;
                    break;

                case EMenusTutorialStep.EnterName:
                    // Completed challenges come back through OnNameEntered, which stores them and
                    // starts Outro.
                    TutorialUtils.CompleteTutorial(m_BaseEditor.PlayerData, OnNameEntered);
                    break;

                case EMenusTutorialStep.Outro:
                    // Re-enables pinch and the HQ, base, news and challenges buttons locked by
                    // earlier steps.
                    m_BaseEditor.TutorialSetPinch(true);

                    BaseEditorHudScreen hud = m_BaseEditor.TutorialGetHud();
                    hud.TutorialDisableHQButtons(false, false, false, false);
                    hud.TutorialDisableBaseButtons(false, false);
                    hud.TutorialDisableNewsButton(false);
                    hud.TutorialDisableChallengesButton(false);

                    if (m_CompletedChallenges != null)
                    {
                        Popups.ShowChallengeCompletePopups(m_CompletedChallenges, null, null);
                        m_CompletedChallenges = null;
                    }
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Runs before the tapped popup closes, so m_CurrentPopupIndex is still that popup's index; for
    /// example, in Fuel a tap on popup 1 highlights the fuel icons before popup 2 appears.
    /// </summary>
    protected override void OnHighlightClicked(GameObject a_3DGO, GameObject a_2DGO)
    {
        EMenusTutorialStep menusTutorialStep = (EMenusTutorialStep)m_CurrentStepIndex;

        bool shouldSendClick = true;

        switch (menusTutorialStep)
        {
            case EMenusTutorialStep.GoToFuse:
                // This captain selection is undone by the deselects at the start of Fuel and
                // PvPBriefing.
                if (m_CurrentPopupIndex == 0)
                {
                    m_BaseEditor.TutorialSelectCaptain();
                    m_BaseEditor.TutorialGetHud().TutorialDisableUnitButtons(true, false, true);
                }
                break;

            case EMenusTutorialStep.Fuel:
                if (m_CurrentPopupIndex == 0)
                {
                    SelectAttackModeScreen attackScreen = m_MenuBase.GetScreen<SelectAttackModeScreen>();
                    attackScreen.TutorialDisableButtons(true, false, true, true);
                }
                if (m_CurrentPopupIndex == 1)
                {
                    MissionScreen missionScreen = m_MenuBase.GetScreen<MissionScreen>();
                    missionScreen.TutorialDisableButtons(true, true, false, true);
                    missionScreen.TutorialHighlightFuelIcon();
                    m_MenuBase.PlayerInfoBar.TutorialHighlightFuelIcon();
                }
                if (m_CurrentPopupIndex == 2)
                {
                    // The third Fuel popup records the stage and destroys this tutorial object; if
                    // the tutorial is started again, StartStep's stage check skips Fuel.
                    Player.Get().CompleteTutorialStage(Player.ETutorialStages.Fuel);
                    Object.Destroy(gameObject);
                }
                break;

            case EMenusTutorialStep.BaseEditor:
                // The tap is not forwarded to the button under the highlight; EndStep does the
                // focusing instead.
                shouldSendClick = false;
                break;

            case EMenusTutorialStep.District01:
                // a_3DGO is the world object found by the popup's camera raycast; its unlock
                // button is clicked directly, and the two editor events then record District01 and
                // start the next step.
                m_DistrictUnlocker = a_3DGO.GetComponent<DistrictUnlocker>();
                m_DistrictUnlocker.IsTutorial = true;

                InWorldButton tmpButton = a_3DGO.GetComponent<InWorldButton>();
                tmpButton.OnClicked();

                m_BaseEditor.OnDistrictUnlockDone += OnDistrictUnlockDone;
                m_BaseEditor.OnUnlockPopupClosed += OnUnlockPopupClosed;
                break;

            case EMenusTutorialStep.PvPBriefing:
                if (m_CurrentPopupIndex == 0)
                {
                    SelectAttackModeScreen attackScreen = m_MenuBase.GetScreen<SelectAttackModeScreen>();
                    attackScreen.TutorialDisableButtons(true, true, false, true);
                }
                if (m_CurrentPopupIndex == 1)
                {
                    MissionScreen missionScreen = m_MenuBase.GetScreen<MissionScreen>();
                    missionScreen.TutorialDisableButtons(true, true, false, true);
                }
                if (m_CurrentPopupIndex == 2)
                {
                    Player.Get().CompleteTutorialStage(Player.ETutorialStages.PvPBriefing);

                    // Ends like Fuel, but starts a tutorial mission before destroying this object.
                    TutorialMissionStarter.StartTutorialMission(2);

                    Object.Destroy(gameObject);
                }

                break;

            default:
                break;
        }

        // The click goes to the UI object found by the popup's +Z raycast; SendClickMessage
        // ignores null.
        if (shouldSendClick)
        {
            SendClickMessage(a_2DGO);
        }

        PlayTutorialAudio(a_2DGO);

        // Structure buttons are locked again after the forwarded click, so the lock holds whatever
        // that click changed.
        switch (menusTutorialStep)
        {
            case EMenusTutorialStep.Collecting:
                m_BaseEditor.TutorialGetHud().TutorialDisableStructureButtons(true, true);
                break;

            default:
                break;
        }
    }

    //Callbacks:
    //---------------------------------------------------------------------
    private void OnFusionPopupShown()
    {
        // Each callback unsubscribes itself before acting, so a repeated event cannot advance the
        // tutorial twice.
        m_FusionScreen.OnFusionPopupShown -= OnFusionPopupShown;

        StartStep();
    }

    private void OnFusionResultClose()
    {
        m_FusionScreen.OnFusionResultsClosed -= OnFusionResultClose;
        // Tutorial mode is switched off and the menu steps back a screen before Fusion is recorded
        // and the next step starts.
        m_FusionScreen.IsTutorial = false;

        m_MenuBase.GoToPreviousScreen();

        Player.Get().CompleteTutorialStage(Player.ETutorialStages.Fusion);

        StartStep();
    }

    private void OnDistrictUnlockDone()
    {
        m_BaseEditor.OnDistrictUnlockDone -= OnDistrictUnlockDone;
        // Only records the stage; the step advances when the unlock popup closes, in
        // OnUnlockPopupClosed.
        Player.Get().CompleteTutorialStage(Player.ETutorialStages.District01);
    }

    private void OnUnlockPopupClosed()
    {
        m_BaseEditor.OnUnlockPopupClosed -= OnUnlockPopupClosed;

        StartStep();
    }

    private void OnStructureBuild()
    {
        m_BaseEditor.OnStructureBuild -= OnStructureBuild;

        Player.Get().CompleteTutorialStage(Player.ETutorialStages.Foundry);

        StartStep();
    }

    /// <summary>
    /// Subscribed by the collect coroutine after it requests HQ editor mode; it starts the step
    /// after Collecting.
    /// </summary>
    private void OnSwitchedMode()
    {
        m_BaseEditor.OnSwitchedMode -= OnSwitchedMode;

        StartStep();
    }

    private void OnBuildFoundryTweenDone()
    {
        m_BaseEditor.OnTutorialTweenDone -= OnBuildFoundryTweenDone;

        ShowPopup();
    }

    private void OnCollectSwitchModeDone()
    {
        m_BaseEditor.OnSwitchedMode -= OnCollectSwitchModeDone;

        m_BaseEditor.TutorialGetHud().TutorialDisableBaseButtons(true, true);
    }

    private void OnCollectTweenDone()
    {
        m_BaseEditor.OnTutorialTweenDone -= OnCollectTweenDone;

        // With nothing selected, the first silo across the base's districts is selected: the inner
        // break stops at the first match, and the outer break then leaves the district loop. If no
        // silo exists, null is passed.
        if(m_BaseEditor.TutorialSelectedStructure() == null)
        {
            Structure structure = null;

            PlayerBase playerBase = PlayerBase.GetPlayerBase();
            foreach (District district in playerBase.Districts)
            {
                foreach (Structure dstStruct in district.Structures)
                {
                    if (dstStruct.Definition.m_StructureType == GameData.EStructureType.Silo)
                    {
                        structure = dstStruct;
                        break;
                    }
                }

                if (structure != null)
                {
                    break;
                }
            }

            m_BaseEditor.TutorialSelectStructure(structure);
        }

        ShowPopup();

        m_BaseEditor.TutorialGetHud().TutorialDisableStructureButtons(true, false);
        m_BaseEditor.TutorialGetHud().TutorialDisableBaseButtons(true, true);
    }

    private void OnCollectAnimationDone()
    {
        // The silo is looked up again through the selection to unsubscribe, so the selection must
        // not change between EndStep and the end of the animation.
        StructureSilo silo = m_BaseEditor.TutorialSelectedStructure().GetComponent<StructureSilo>();
        silo.SteelGeneratorVisuals.OnCollectAnimationDone -= OnCollectAnimationDone;

        // Started by name, so the string must match the coroutine method's name exactly; a rename
        // still compiles but the coroutine no longer starts.
        StartCoroutine("OnCollectanimationDoneCoroutine");
    }

    private System.Collections.IEnumerator OnCollectanimationDoneCoroutine()
    {
        // Waits one second after the animation, then switches to HQ editor; OnSwitchedMode then
        // starts the next step.
        yield return new WaitForSeconds(1.0f);

        m_BaseEditor.TutorialSwitchMode(BaseEditorHudScreen.EBaseMode.HQEditor);
        m_BaseEditor.OnSwitchedMode += OnSwitchedMode;
    }

    private void OnHQHudShown()
    {
        m_BaseEditor.TutorialGetHud().OnHQHudShown -= OnHQHudShown;
        // PvPBriefing's popup, hidden in StartStep, reappears once the HQ HUD is shown.
        ShowPopup();
    }

    private void OnNameEntered(List<ChallengeProgress> a_CompletedChallenges)
    {
        m_CompletedChallenges = a_CompletedChallenges;
        StartStep(); 
    }
}
