/*
 * Models a timed shield on a unit. Init links it to the unit's UnitShielding and sets full
 * strength. EnableShield turns it on, and Update then drains strength over m_ShieldDuration while
 * regenerating health, switching the shield off at zero. While active it takes damage routed
 * through UnitShielding.OnShieldDamage and returns the part that gets past it. Every strength
 * change raises EventShieldValueChanged with the normalized value, and switching off raises
 * EventShieldDisabled.
 */
using System;
using UnityEngine;
 
[RequireComponent(typeof(AudioPlayer))]
public class Shield : MonoBehaviour
{
    #region Public Events
    public event Action<float> EventShieldValueChanged;
    public event Action         EventShieldDisabled;
    #endregion
     
    #region Public Properties
    public bool IsActive
    {
        get { return m_IsActive; }
    }
 
    /// <summary>
    /// Ready only when off and fully charged. Within this class, charge rises again only through
    /// Init, EnableShield or the NormalizedShieldValue setter.
    /// </summary>
    public bool IsAvailable
    {
        get
        {
            return (!IsActive) && (NormalizedShieldValue >= 1f);
        }
    }
 
    public float NormalizedShieldValue
    {
        get
        {
            // Strength as a fraction of the maximum; relies on Init having set
            // m_MaxShieldStrength.
            return ShieldStrength / m_MaxShieldStrength;
        }
 
        set
        {
            // Input is clamped to [0,1] before scaling, so 1.4 sets full strength.
            ShieldStrength = m_MaxShieldStrength * Mathf.Clamp01(value);
        }
    }
    #endregion
 
     
    #region Bridge Properties
    [SerializeField]
    private float       m_ShieldDuration                = 1f;
    [SerializeField]
    private float       m_ShieldStrengthMultiplier      = 1f;
    [SerializeField]
    private float       m_AbsorbedDamageMultiplier;
    [SerializeField]
    private float       m_DrainDamageMultiplier         = 1f;
    [SerializeField]
    private float       m_HealthRegenRatioPerSecond;
    [SerializeField]
    private bool        m_DisableTargeting;
    [SerializeField]
    private AnimationClip   m_AppearAnimation;
    [SerializeField]
    private AnimationClip   m_DissepateAnimation;
    [SerializeField]
    private AnimationClip   m_ImpactAnimation;
    [SerializeField]
    private GameObject  m_ShieldModelGO;
    [SerializeField]
    private string      m_ShieldAudioName               = "Shield";
    [SerializeField]
    private string      m_ShieldEndAudioName            = "ShieldEnd";
    #endregion
 
 
    #region Private Properties
    private bool        m_IsActive;
    private Unit        m_Unit;
    private float       m_CumulativeHealthRegeneration;
    private float       m_ShieldStrength;
    private float       m_MaxShieldStrength;
     
    private Animation   m_CachedAnimation;
    private AudioPlayer m_AudioPlayer;
    #endregion
 
     
    #region Public Methods
    public void Init(Unit a_Unit)
    {
        m_CachedAnimation               = animation;
 
        m_Unit                          = a_Unit;
        m_Unit.SetShield(this);
        gameObject.layer                = Layers.GetShieldLayer(a_Unit.Faction);
        m_ShieldModelGO.SetActive(false);
        m_AudioPlayer                   = GetComponent<AudioPlayer>();
        m_AudioPlayer.UpdateTransformOnceStarted = m_Unit.Faction == Unit.EFaction.PLAYER;
        // Maximum strength scales with the unit's max health. Example: 200 health and multiplier
        // 0.5 give 100.
        m_MaxShieldStrength             = m_Unit.UnitShielding.MaxHealth * m_ShieldStrengthMultiplier;
        ShieldStrength                  = m_MaxShieldStrength;
         
        // Subscribes OnShieldDamage, whose return value is the damage left after the shield.
        m_Unit.UnitShielding.OnShieldDamage += OnShieldDamage;
    }
 
    private void Update()
    {
        if (m_IsActive)
        {
            UnitShielding shielding = m_Unit.UnitShielding;
 
            // Regeneration accumulates fractional health and applies only whole points; the rest
            // carries over. Example: max health 200, ratio 0.05 and deltaTime 0.02 add 0.2 per
            // frame. After six frames, 1.2 adds 1 health and leaves 0.2.
            m_CumulativeHealthRegeneration  += shielding.MaxHealth * m_HealthRegenRatioPerSecond * Time.deltaTime;
            if (m_CumulativeHealthRegeneration > 1f)
            {
                int valueToRegenerate               = Mathf.FloorToInt(m_CumulativeHealthRegeneration);
                shielding.Health                    += valueToRegenerate;
                m_CumulativeHealthRegeneration      -= valueToRegenerate;
            }
             
            // The drain rate is the maximum divided by the duration, so a full shield lasts
            // m_ShieldDuration seconds; 100 strength over 5 s drains 20 per second. Damage can
            // push strength to or below zero, and this check then switches the shield off on the
            // next frame.
            float newShieldStrength = ShieldStrength - m_MaxShieldStrength / m_ShieldDuration * Time.deltaTime;
             
            if (newShieldStrength <= 0f)
            {
                ShieldStrength = 0f;
                DisableShield();
            }
            else
            {
                ShieldStrength = newShieldStrength;
            }            
        }
        else if (!m_CachedAnimation.isPlaying)
        {
            // Once the shield is off, the model is hidden only after no animation is playing,
            // letting the dissipate clip finish.
            m_ShieldModelGO.SetActive(false);
        }
    }
 
    private float OnShieldDamage(float a_ShieldDamage)
    {
        // The drain multiplier scales damage before it reaches the shield. When the shield is off,
        // all scaled damage passes through.
        float scaledDamage      = a_ShieldDamage * m_DrainDamageMultiplier;
        float damageTaken       = scaledDamage;
 
        if (IsActive)
        {
            ShieldStrength      -= scaledDamage;
             
            // Passed damage is whatever drove strength below zero, capped at the scaled damage.
            // Example: strength 10 and scaled damage 25 leave −15, so 15 passes; strength 30
            // leaves 5, so nothing passes.
            damageTaken         = Mathf.Max(Mathf.Min(-ShieldStrength, scaledDamage), 0f);
 
            if (m_ImpactAnimation != null && m_DrainDamageMultiplier > 0f)
            {
                m_CachedAnimation.Play(m_ImpactAnimation.name);
            }
        }
 
        return damageTaken;
    }
 
    /// <summary>
    /// Enables the shield with the normalized specified strength. In [0,1]
    /// </summary>
    public void EnableShield(float a_NormalizedStrength)
    {
        if (!m_IsActive)
        {
            m_ShieldModelGO.SetActive(true);
            m_CachedAnimation.Play(m_AppearAnimation.name);
 
            m_AudioPlayer.AudioItemName = m_ShieldAudioName;
            m_AudioPlayer.Play();
             
            // Strength is not clamped here, unlike in the NormalizedShieldValue setter.
            ShieldStrength                  = a_NormalizedStrength * m_MaxShieldStrength;
            m_Unit.UnitShielding.AbsorbedDamageMultiplier = m_AbsorbedDamageMultiplier;
            m_Unit.UnitShielding.IsShielded = true;
 
            if(m_DisableTargeting)
            {
                m_Unit.AIController.DisableTargeting();
            }
             
            m_IsActive                      = true;
        }
        else
        {
            Debug.LogError("Shield.Apply(): Tried to turn on a already active shield!");
        }
    }
 
    public void DisableShield()
    {
        if (m_IsActive)
        {
            m_CachedAnimation.Play(m_DissepateAnimation.name);
 
            m_AudioPlayer.Stop();
 
            if (m_Unit.Faction == Unit.EFaction.PLAYER)
            {
                m_AudioPlayer.AudioItemName = m_ShieldEndAudioName;
                m_AudioPlayer.Play();
            }
             
            // Undoes what EnableShield set on the shielding; the end sound plays only for player
            // units.
            m_Unit.UnitShielding.AbsorbedDamageMultiplier = 0f;
            m_Unit.UnitShielding.IsShielded = false;
             
            if(m_DisableTargeting)
            {
                m_Unit.AIController.EnableTargeting();
            }
             
             
            m_IsActive                      = false;
             
            // The disabled event fires after m_IsActive is cleared, so handlers see the shield as
            // off.
            SendShieldDisabledEvent();
        }
        else
        {
            Debug.LogError("Shield.Stop(): Tried to turn off a non-active shield!");
        }
    }
    #endregion
 
     
    #region Private Methods
    private void SendShieldValueChangedEvent()
    {
        if(EventShieldValueChanged != null)
        {
            EventShieldValueChanged(NormalizedShieldValue);
        }
    }
 
    private void SendShieldDisabledEvent()
    {
        if(EventShieldDisabled != null)
        {
            EventShieldDisabled();
        }
    }
    #endregion
 
     
    #region Setters
    private float ShieldStrength
    {
        get { return m_ShieldStrength; }
 
        set
        {
            m_ShieldStrength = value;
            SendShieldValueChangedEvent();
        }
    }
    #endregion
}
