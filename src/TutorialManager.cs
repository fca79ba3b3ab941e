/*
 * Base class for a tutorial made of inspector-configured steps, each with an optional object whose
 * child TutorialPopups are shown one after another. StartStep advances the shared
 * m_CurrentStepIndex and activates the step, and each popup close calls ShowNextPopup. After the
 * last popup, EndStep hides the step and starts the next one either at once or through the
 * WaitAndGotoNextStep coroutine. Subclasses hook in by overriding StartStep, EndStep and the
 * Evaluate and On methods, and must handle highlight taps; the object destroys itself after its
 * last step.
 */
using UnityEngine;
using System.Collections;

public abstract class TutorialManager : MonoBehaviour
{
    [System.Serializable]
    public class TutorialStep
    {
        public GameObject m_StepGameObject;
        public float m_TimeTillNextStep;
        /// <summary>
        /// Filled in Awake from the step object's children, inactive ones included.
        /// </summary>
        [System.NonSerialized]
        public TutorialPopup[] m_Popups;
    }

    //Inspector:
    //-------------------------------------------------------------------------------------------------
    [SerializeField]
    TutorialStep[] m_TutorialSteps = null;
    [SerializeField]
    GameObject m_Blocker = null;
    
    //Members:
    //-------------------------------------------------------------------------------------------------
    protected int m_TotalSteps;
    protected int m_CurrentStepIndex;
    protected TutorialStep m_CurrentStep;

    int m_TotalPopups;
    protected int m_CurrentPopupIndex;
    TutorialPopup m_CurrentPopup;

    /// <summary>
    /// Starts true so GetStepSuccess reports success before any step has been waited on.
    /// </summary>
    private bool m_StepSucceeded = true;
    private bool m_StepRepeated = false;

    //Methods:
    //-------------------------------------------------------------------------------------------------
    private void Awake()
    {
        m_StepSucceeded = true;
        DisableBlocker();

        foreach (TutorialStep step in m_TutorialSteps)
        {
            if (step.m_StepGameObject != null)
            {
                step.m_Popups = step.m_StepGameObject.GetComponentsInChildren<TutorialPopup>(true);
                step.m_StepGameObject.SetActive(false);
            }
        }

        m_TotalSteps = m_TutorialSteps.Length;
        // Both start at -1 because StartStep and ShowNextPopup increment before use, so the first
        // call lands on 0.
        m_CurrentStepIndex = -1;
        m_CurrentPopupIndex = -1;
    }

    public virtual void StartTutorial()
    {
        StartStep();
    }

    protected virtual void StartStep()
    {
        ++m_CurrentStepIndex;

        if (m_CurrentStepIndex < m_TotalSteps)
        {
            m_CurrentStep = m_TutorialSteps[m_CurrentStepIndex];
            // When EvaluateStepSkip returns true nothing else happens here, so the subclass must
            // advance the step itself.
            if (!EvaluateStepSkip())
            {
                if (m_CurrentStep.m_StepGameObject != null)
                {
                    m_CurrentStep.m_StepGameObject.SetActive(true);

                    EnableBlocker();

                    m_TotalPopups = m_CurrentStep.m_Popups.Length;
                    ShowNextPopup();
                }
                else
                {
                    // A step with no object has no popups and goes straight to waiting for its
                    // success.
                    StartCoroutine(WaitAndGotoNextStep());
                }
            }
        }
    }

    protected virtual bool EvaluateStepSkip()
    {
        return false;
    }

    protected virtual bool EvaluateStepSuccess()
    {
        return true;
    }
    protected virtual bool EvaluateStepRepeat()
    {
        return false;
    }

    public bool GetStepSuccess()
    {
        return m_StepSucceeded;
    }

    protected virtual void EndStep(bool a_SkipWait)
    {
        // Reset so the next step's first ShowNextPopup lands on popup 0.
        m_CurrentPopupIndex = -1;
        DisableBlocker();

        if (m_CurrentStep.m_StepGameObject != null)
        {
            m_CurrentStep.m_StepGameObject.SetActive(false);
        }

        // For example, with 11 steps, ending index 9 continues to 10, while ending index 10
        // destroys the tutorial object.
        if (m_CurrentStepIndex < (m_TotalSteps - 1))
        {
            if (a_SkipWait)
            {
                StartStep();
            }
            else
            {
                StartCoroutine(WaitAndGotoNextStep());
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    protected virtual void OnStepSuccess()
    {

    }

    protected virtual void OnStepRepeat()
    {

    }

    protected bool IsStepRepeated()
    {
        return m_StepRepeated;
    }

    IEnumerator WaitAndGotoNextStep()
    {
        m_StepRepeated = false;
        m_StepSucceeded = EvaluateStepSuccess();
        // Polls once per frame until the step succeeds or asks to repeat; with the default
        // overrides, success is immediate.
        while (!m_StepSucceeded)
        {
            yield return null;

            m_StepSucceeded = EvaluateStepSuccess();
            m_StepRepeated = EvaluateStepRepeat();
            if (m_StepRepeated)
                break;
        }

        if (m_StepRepeated)
        {
            OnStepRepeat();
            // Decrementing first makes StartStep's increment land on the same index, so the step
            // reruns from its first popup.
            --m_CurrentStepIndex;
            m_CurrentPopupIndex = -1;
            StartStep();
        }
        else
        {
            OnStepSuccess();

            // A negative delay never starts the next step here, so the subclass must call
            // StartStep itself; otherwise, for example, 2.0 waits two seconds and then for as long
            // as the game stays paused.
            if (0.0f <= m_CurrentStep.m_TimeTillNextStep)
            {
                yield return new WaitForSeconds(m_CurrentStep.m_TimeTillNextStep);

                while (PauseManager.IsPaused())
                {
                    yield return null;
                }

                StartStep();
            }
        }
    }

    public void EnableBlocker()
    {
        m_Blocker.SetActive(true);
    }

    public void DisableBlocker()
    {
        m_Blocker.SetActive(false);
    }

    void ShowNextPopup()
    {
        ++m_CurrentPopupIndex;

        if (m_CurrentPopupIndex < m_TotalPopups)
        {
            m_CurrentPopup = m_CurrentStep.m_Popups[m_CurrentPopupIndex];
            // The popup calls back OnPopupClose when it closes and OnHighlightClicked when its
            // highlight is tapped.
            m_CurrentPopup.Activate(this, OnPopupClose, OnHighlightClicked);
        }
        else
        {
            EndStep(false);
        }
    }

    /// <summary>
    /// Hide and show reuse the current popup without firing its close callback, so the step does
    /// not advance.
    /// </summary>
    protected void HidePopup()
    {
        m_CurrentPopup.HidePopup();
    }

    protected void ShowPopup()
    {
        m_CurrentPopup.ShowPopup();
    }

    protected virtual void OnPopupClose()
    {
        ShowNextPopup();
    }

    protected abstract void OnHighlightClicked(GameObject a_3DGO, GameObject a_2DGO);

    protected void SendClickMessage(GameObject a_2DGO)
    {
        if (a_2DGO != null)
        {
            // The tap reaches the 2D object as an OnClick message; null means the raycast hit
            // nothing.
            a_2DGO.SendMessage("OnClick");
        }
    }

    protected void PlayTutorialAudio(GameObject a_2DGO)
    {
        if (a_2DGO != null)
        {
            UIButtonAudioPlayer buttonAudioPlayer = a_2DGO.GetComponent<UIButtonAudioPlayer>();
            if (buttonAudioPlayer != null)
            {
                buttonAudioPlayer.TutorialPress();
            }
        }
    }
}
