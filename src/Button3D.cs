/*
 * Keeps a 3D button's look and input in step with an enabled or disabled state, switching its
 * collider, two sets of objects, the tint of its child widgets and a press animation. Awake caches
 * the collider, the animation and the child widgets, and sets the label's localization key. Start
 * records each widget's original colour, and the tint needs those colours. Start and OnEnable both
 * re-apply the current state through SetButtonState. OnPress plays the animation forward on press
 * and backward on release, and OnButtonStateChange is raised only when the state actually differs.
 */
using UnityEngine;

public class Button3D : MonoBehaviour
{
    public enum EButtonState
    {
        Disabled = 0,
        Normal
    }
    
    public event System.Action<Button3D> OnButtonStateChange;

    [SerializeField]
    private GameObject[] m_ShownWhenDisabledObjects;
    
    [SerializeField]
    private GameObject[] m_ShownWhenEnabledObjects;
    
    [SerializeField]
    private GameObject m_ActiveButton;
    
    [SerializeField]
    private UILabel m_Label;
    
    private Animation m_ActiveButtonAnimation;
    
    private UIWidget[] m_AllWidgets;
    
    private Color[] m_OriginalWidgetColors;

    /// <summary>
    /// Multiplied channel by channel with each widget's original colour, so RGB is kept and alpha
    /// drops to 30%.
    /// </summary>
    private Color m_DisabledElementColor = new Color(1.0f, 1.0f, 1.0f, 0.3f);

    private Collider m_CachedCollider;
    
    [SerializeField]
    private string m_LocalizationString = string.Empty;

    private EButtonState m_ButtonState = EButtonState.Normal;

    public EButtonState State
    {
        get { return m_ButtonState; }
    }
    
    public bool isEnabled
    {
        get
        {
            return (m_ButtonState != EButtonState.Disabled);
        }
        
        set
        {
            if (value)
            {
                SetButtonState(EButtonState.Normal);
            }
            else
            {
                SetButtonState(EButtonState.Disabled);
            }
        }
    }

    public UILabel Label
    {
        get
        {
            return m_Label;
        }

    }

    void Awake()
    {
        m_CachedCollider = collider;

        if (m_ActiveButton != null)
        {
            m_ActiveButtonAnimation = m_ActiveButton.animation;
        }

        if(m_Label != null)
        {
            m_Label.localize.key = m_LocalizationString;
        }

        // Gathered here but tinted only after Start fills the colour array, so a state set before
        // Start changes objects and the collider but not the widget colours.
        m_AllWidgets = GetComponentsInChildren<UIWidget>();
    }
    
    void Start()
    {
        int widgetCount = m_AllWidgets.Length;
        // Parallel to m_AllWidgets by index, so disabling can always derive from the untinted
        // colour instead of compounding tints.
        m_OriginalWidgetColors = new Color[widgetCount];
        
        for (int i = 0; i < widgetCount; i++)
        {
            m_OriginalWidgetColors[i] = m_AllWidgets[i].color;
        }
        
        // Re-applied so that a state set before this point also gets its widget tint.
        SetButtonState(m_ButtonState);
    }
    
    void OnEnable()
    {
        SetButtonState(m_ButtonState);
    }

    void OnPress(bool pressed)
    {
        if (isEnabled && m_ActiveButtonAnimation != null)
        {
            int direction = pressed ? 1 : -1;
        
            bool playedFromStart = false;
            
            // If idle, the clip starts from the end that matches the direction: from 0 on press,
            // from its length on release. If already playing, only the speed sign flips, so the
            // motion turns around mid-way.
            if (m_ActiveButtonAnimation.isPlaying == false)
            {
                m_ActiveButtonAnimation.Play();
                
                playedFromStart = true;
            }
            
            foreach (AnimationState state in m_ActiveButtonAnimation)
            {
                // Abs keeps the authored speed and direction supplies the sign; 2 with release
                // becomes -2.
                state.speed = Mathf.Abs(state.speed) * direction;
                                                    
                if (playedFromStart == true)
                {            
                    if (pressed == true)
                    {
                        state.time = 0;
                    }
                    else
                    {
                        state.time = state.length;
                    }
                }
            }
        }
    }
    
    void SetButtonState(EButtonState state)
    {
        // Read before assigning, so listeners hear only real changes while the visuals are
        // re-applied on every call.
        bool changing = (m_ButtonState != state);
        m_ButtonState = state;
        
        bool bEnabled = (state != EButtonState.Disabled);
    
        if (m_CachedCollider != null) m_CachedCollider.enabled = bEnabled;
            
        foreach (GameObject go in m_ShownWhenDisabledObjects)
        {
            go.SetActive(!bEnabled);
        }
        
        foreach (GameObject go in m_ShownWhenEnabledObjects)
        {
            go.SetActive(bEnabled);
        }

        if(m_AllWidgets != null && m_OriginalWidgetColors != null)
        {
            int widgetCount = m_AllWidgets.Length;
            
            for (int i = 0; i < widgetCount; i++)
            {
                Color originalCol = m_OriginalWidgetColors[i];
                
                // Example: original (1, 0.5, 0, 1) disabled becomes (1, 0.5, 0, 0.3).
                m_AllWidgets[i].color = bEnabled ? originalCol : m_DisabledElementColor * originalCol;
            }
        }
        
        if (bEnabled && m_ActiveButtonAnimation != null)
        {
            // Samples the clip at time 0 so an enabled button shows its unpressed pose.
            m_ActiveButton.SampleAnimation(m_ActiveButtonAnimation.clip, 0.0f);
        }
        
        if (changing)
        {
            OnButtonStateChange.SafeCall(this);
        }
    }

    public void SetLabel(string localizationString)
    {
        // Stored as well, so a key set before Awake is applied there.
        m_LocalizationString = localizationString;

        if(m_Label != null)
        {
            m_Label.localize.key = m_LocalizationString;
        }
    }
}
