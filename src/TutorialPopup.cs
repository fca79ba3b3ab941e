/*
 * Tutorial popup that a TutorialManager activates with a close callback and a highlight callback.
 * Next or back closes it, while pressing the highlight raycasts for the world and UI objects under
 * it, passes them to the highlight callback, then closes. Closing fires the close callback once,
 * which moves the manager to its next popup; HidePopup and ShowPopup toggle visibility without
 * firing it. Start wires the buttons, can rescale the highlight and arrow for the UI root's scale,
 * and plays the plop animation.
 */
using UnityEngine;

public class TutorialPopup : Popup
{
    //Inspector:
    //-------------------------------------------------------------------------------------------------
    [SerializeField]
    private GameObject m_NextButton = null;
    [SerializeField]
    private GameObject m_HighlightButton = null;
    [SerializeField]
    private bool m_ScaleHighlightPosition = false;
    [SerializeField]
    private GameObject m_Arrow = null;
    /// <summary>
    /// Layers that both raycasts in OnHighlightClicked may hit.
    /// </summary>
    [SerializeField]
    private LayerMask m_ClickableLayers = 0;
    [SerializeField]
    private Animation m_PlopAnimation = null;

    //Members:
    //-------------------------------------------------------------------------------------------------
    TutorialManager m_Manager = null;

    System.Action m_OnPopupClose = null;
    System.Action<GameObject, GameObject> m_OnHighlight = null;

    /// <summary>
    /// The Next button is the back button and OnBackPressed runs OnNextClicked, so back behaves
    /// like Next.
    /// </summary>
    protected override GameObject BackButton
    {
        get 
        {
            return m_NextButton;
        }
    }

    //Methods:
    //-------------------------------------------------------------------------------------------------
    void Start()
    {
        if (m_NextButton != null)
        {
            UIEventListener.Get(m_NextButton).onClick += (GameObject button) => { OnNextClicked(); };
        }

        if (m_HighlightButton != null)
        {
            // m_OnHighlight is read when the press arrives, not when Start runs, so it uses the
            // callback set by the latest Activate.
            UIEventListener.Get(m_HighlightButton).onPress += (GameObject button, bool IsPressed) => { OnHighlightClicked(m_OnHighlight); };
        }

        if (m_ScaleHighlightPosition == true)
        {
            UIRoot root = transform.GetFirstComponentInParents<UIRoot>();
            float scale = root.manualHeightMinimumWidthScale;
            if (scale != 1.0f)
            {
                // For example, a scale of 0.8 gives a factor of 1.25, so a highlight at x 100, y
                // 40 moves to 125, 50 with z unchanged; each animated child also gets a
                // ScaleUITransformAnimation set to this factor.
                float scaleMultiplierThatShouldntExist = 1.0f / scale;

                if (m_HighlightButton != null)
                {
                    Transform highLightTransfrom = m_HighlightButton.transform;

                    Vector3 scaledPosition = highLightTransfrom.position;
                    scaledPosition.x *= scaleMultiplierThatShouldntExist;
                    scaledPosition.y *= scaleMultiplierThatShouldntExist;
                    highLightTransfrom.position = scaledPosition;

                    Animation[] animations = m_HighlightButton.GetComponentsInChildren<Animation>();
                    foreach ( Animation animation in animations )
                    {
                        ScaleUITransformAnimation animationScaler = animation.gameObject.AddComponent<ScaleUITransformAnimation>();
                        animationScaler.SetScaleFactor(scaleMultiplierThatShouldntExist);
                    }
                }
                if ( m_Arrow != null )
                {
                    Transform arrowTransfrom = m_Arrow.transform;

                    Vector3 scaledPosition = arrowTransfrom.position;
                    scaledPosition.x *= scaleMultiplierThatShouldntExist;
                    scaledPosition.y *= scaleMultiplierThatShouldntExist;
                    arrowTransfrom.position = scaledPosition;

                    // Unlike the highlight, the arrow's local x and y scale are multiplied too.
                    Vector3 scaledScale = arrowTransfrom.localScale;
                    scaledScale.x *= scaleMultiplierThatShouldntExist;
                    scaledScale.y *= scaleMultiplierThatShouldntExist;
                    arrowTransfrom.localScale = scaledScale;

                    Animation[] animations = m_Arrow.GetComponentsInChildren<Animation>();
                    foreach (Animation animation in animations)
                    {
                        ScaleUITransformAnimation animationScaler = animation.gameObject.AddComponent<ScaleUITransformAnimation>();
                        animationScaler.SetScaleFactor(scaleMultiplierThatShouldntExist);
                    }
                }
            }
        }

        if (m_PlopAnimation != null)
        {
            m_PlopAnimation.Play();
        }
    }

    public void Activate(TutorialManager a_Manager, System.Action a_OnPopupClose, System.Action<GameObject, GameObject> a_OnHighlight)
    {
        m_Manager = a_Manager;
        m_OnPopupClose = a_OnPopupClose;
        m_OnHighlight = a_OnHighlight;

        base.Activate();
    }

    void OnNextClicked()
    {
        Deactivate();
    }

    protected override void OnBackPressed()
    {
        OnNextClicked();
    }

    void OnHighlightClicked(System.Action<GameObject, GameObject> a_CallbackAction)
    {
        // The highlight's collider and the manager's blocker are switched off only for the two
        // raycasts and restored before the callback runs.
        m_HighlightButton.collider.enabled = false;
        m_Manager.DisableBlocker();

        GameObject gameplayRaycastHit = null;
        UICamera cameraForLayer = UICamera.FindCameraForLayer(m_HighlightButton.layer);
        if ( Camera.main != null && cameraForLayer != null )
        {
            // The highlight's position is projected to the screen with its UI camera, then cast
            // from the main camera for up to 200 units to find the world object under it; if
            // either camera is missing, it stays null.
            Vector3 focusWorldPos = cameraForLayer.cachedCamera.WorldToScreenPoint(m_HighlightButton.transform.position);
            Ray focusRay = Camera.main.ScreenPointToRay(focusWorldPos);
            RaycastHit rayHit;
            if (Physics.Raycast(focusRay, out rayHit, 200f, m_ClickableLayers.value))
            {
                gameplayRaycastHit = rayHit.collider.gameObject;
            }
        }

        GameObject guiplayerRaycasthit = null;
        // The second ray starts at the highlight itself and runs along +Z for up to 200 units to
        // find the UI object beneath it.
        Ray localRayHit = new Ray( m_HighlightButton.transform.position, new Vector3(0.0f, 0.0f, 1.0f ));
        RaycastHit guilayerRayHit;
        if (Physics.Raycast(localRayHit, out guilayerRayHit, 200f, m_ClickableLayers.value))
        {
            guiplayerRaycasthit = guilayerRayHit.collider.gameObject;
        }

        m_HighlightButton.collider.enabled = true;
        m_Manager.EnableBlocker();

        // The callback runs before Deactivate, so the manager still has the tapped popup as
        // current when it reacts.
        if ( a_CallbackAction != null )
        {
            a_CallbackAction(gameplayRaycastHit, guiplayerRaycasthit);
        }

        Deactivate();
    }

    public override void Deactivate()
    {
        // The close callback is cleared after one call, so a second Deactivate does not advance
        // the manager again.
        if (m_OnPopupClose != null)
        {
            m_OnPopupClose();
            m_OnPopupClose = null;
        }

        m_OnHighlight = null;

        base.Deactivate();
    }

    public void HidePopup()
    {
        // Skips this class's Deactivate and leaves both callbacks in place, so the popup can be
        // shown again and still close normally.
        base.Deactivate();
    }

    public void ShowPopup()
    {
        base.Activate();
    }
}
