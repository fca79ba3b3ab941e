using System;
using UnityEngine;

/// <summary>
/// Simple script that just switches between three states... enabled/pressed/disabled...
/// 
/// Kind of overkill for most buttons... but it does work nice when a UIButton is on a parent and we want to use button feedback on a child sprite
/// </summary>
public class UIToggleImageButton : MonoBehaviour
{
    // Define the 3 different states we can be in
    public enum ButtonState
    {
        Disabled,
        Normal,
        Pressed,
    }

    // Public

    // Gameobjects we want to be inactive when the button is not in normal or pressed states, use this to avoid having to give certain item colliders
    // on child elements and managing their active/inactive states seperately from the lower level UIToggleImageButton script.
    [SerializeField]
    GameObject[] m_HiddenWhenDisabledObjects;

    // The sprite we want to use to record and adjust the visual state of the button, if not set will look for the first one in this object's children
    [SerializeField]
    [HideInInspector]
    public UISprite m_TargetSprite;

    // The string to specify which element of the sprite is supposed to be used in which state
    [SerializeField]
    [HideInInspector]
    public string m_DisabledSprite;

    [SerializeField]
    [HideInInspector]
    public string m_NormalSprite;

    [SerializeField]
    [HideInInspector]
    public string m_PressedSprite;

	// Private

    private bool m_Initialised = false;
    private ButtonState m_ButtonState = ButtonState.Normal;

    private Collider m_CachedCollider;

    private string[] m_ButtonStateNames;

    //------------------------------------------------------------------------
	
	void Awake()
    {
        // The array is indexed by the enum's integer value, so the three assignments below must
        // keep matching the enum order; adding a state without a sprite name here leaves its slot
        // null.
        m_ButtonStateNames = new string[Enum.GetValues(typeof(ButtonState)).Length];
        m_ButtonStateNames[(int)ButtonState.Disabled] = m_DisabledSprite;
        m_ButtonStateNames[(int)ButtonState.Normal] = m_NormalSprite;
        m_ButtonStateNames[(int)ButtonState.Pressed] = m_PressedSprite;

        // Cached once in Awake, so a collider added later is never toggled by SetButtonState.
        m_CachedCollider = collider;

        // If no sprite was specified, try to find one in our children
        if (m_TargetSprite == null)
        {
            m_TargetSprite = GetComponentInChildren<UISprite>();
        }

        // Set last so that SetButtonState calls made before Awake only record the state; OnEnable
        // then applies it once the names and sprite are known.
        m_Initialised = true;
	}

    //------------------------------------------------------------------------

    // Grabbed from UIButton
    void OnEnable ()
    {
        // Reapplies the stored state each time the object is enabled, so a state set while
        // inactive takes effect on activation.
        SetButtonState(m_ButtonState);
    }

    //------------------------------------------------------------------------
    public ButtonState State
    {
        get { return m_ButtonState; }
    }

    //------------------------------------------------------------------------
    public bool Enabled
    {
        get
        {
            return m_ButtonState != ButtonState.Disabled;
        }

        set
        {
            // Enabling only leaves Disabled; a button already Normal or Pressed keeps its state
            // rather than being forced back to Normal.
            if (value) 
            {
                // State name of "Normal" should always exist if any other states exist, recommend always to use "Normal" for the default
                if (m_ButtonState == ButtonState.Disabled)
                { 
                    SetButtonState(ButtonState.Normal);
                }
            }
            else
            {
                SetButtonState(ButtonState.Disabled);
            }

        }
    }

    //------------------------------------------------------------------------
    void OnPress(bool pressed)
    {
        // Presses on a disabled button are ignored, so a release can never bring it out of
        // Disabled.
        if (Enabled)
        {
            SetButtonState(pressed ? ButtonState.Pressed : ButtonState.Normal);
        }
    }

    //------------------------------------------------------------------------
    void SetButtonState(ButtonState a_State)
    {
        m_ButtonState = a_State;

        if (m_Initialised)
        {
            // Update visual state
            if (m_TargetSprite != null)
            {
                // The state is used directly as an index into the name table built in Awake.
                m_TargetSprite.spriteName = m_ButtonStateNames[(int)a_State];
                m_TargetSprite.MakePixelPerfect();
            }

            bool isEnabled = m_ButtonState != ButtonState.Disabled;

            // Can't do simple: enabled = Enabled, because the user could add another UIToggleImageButton script to the item, it would get set initially to Normal, then the users changes they state with
            // SetButtonState multiple times, then it would get set via Enabled... which would cause it to get disabled based upon the above logic.
            if (m_CachedCollider != null)
            {
                m_CachedCollider.enabled = isEnabled;
            }

            // Disable any items which would then be inactive to change intereaction with the button (i.e. tap to add cards)
            for (int a = 0; a < m_HiddenWhenDisabledObjects.Length; a++)
            {
                // The array must hold no null entries, since each one is activated or deactivated
                // without a check.
                m_HiddenWhenDisabledObjects[a].SetActive(isEnabled);
            }
        }
    }

    //------------------------------------------------------------------------
}
