/*
 * Draws a unit's health and shield bars as textured segments that follow the unit and face the
 * camera, and animates a class-specific ability icon for player units. Awake caches the
 * per-segment materials and the bar's frustum checker. Start finds the UnitShielding above this
 * object, subscribes to its health, death, targetability and selection events and its Shield's
 * value event, and then reparents the bar under the mission's dynamic root. The stored health and
 * shield fractions are pushed into texture offsets only while the bar or unit is visible and the
 * unit is targetable, and they are re-applied whenever either of those turns true again.
 */
using UnityEngine;

public sealed class HealthBar : MonoBehaviour
{
    [SerializeField]
    private bool m_ResetPositionOffset = false;
    
    [SerializeField]
    private GameObject m_HealthBarOnlyNode = null;

    [SerializeField]
    private GameObject m_HealthBarWithShieldNode = null;

    [SerializeField]
    private Transform[] m_HealthBarTransforms = null;

    [SerializeField]
    private Transform m_ShieldBarTransform = null;

    [SerializeField]
    private Texture2D m_HealthActiveTexture = null;

    [SerializeField]
    private Texture2D m_HealthInactiveTexture = null;

    [SerializeField]
    private Texture2D m_ShieldActiveTexture = null;

    [SerializeField]
    private Texture2D m_ShieldInactiveTexture = null;

    [SerializeField]
    private Texture2D m_HoveringShieldInactiveTexture = null;

    [SerializeField]
    private Texture2D m_TrackedShieldInactiveTexture = null;

    [SerializeField]
    private Texture2D m_WheeledShieldInactiveTexture = null;

    [SerializeField]
    private GameObject m_TrackedIcon = null;
    
    [SerializeField]
    private GameObject m_WheeledIcon = null;
    
    [SerializeField]
    private GameObject m_HoveringIcon = null;

    [SerializeField]
	private AudioPlayer m_AudioPlayer;

    [SerializeField]
    private AnimationClip m_AbilityIconActivateAnimation = null;
    
    [SerializeField]
    private AnimationClip m_AbilityIconDeactivateAnimation = null;

	[SerializeField]
    private AnimationClip m_AbilityIconPulseAnimation = null;

    /// <summary>
    /// Ability icon states: Update moves Activating to Pulsing or Active, and Deactivating to
    /// Inactive, once the playing clip ends; OnUnitSelected switches between Active and Pulsing.
    /// </summary>
    private enum EAbilityIconAnimationState
    {
        Inactive,
        Activating,
        Active,
        Deactivating,
        Pulsing
    }

    /// <summary>
    /// Starts at Active, so selecting a unit before any shield change makes its icon pulse straight
    /// away.
    /// </summary>
    private EAbilityIconAnimationState m_AbilityIconAnimationState = EAbilityIconAnimationState.Active;

	private Animation m_Animation;
    private bool m_SelectedSquadUnit;
    /// <summary>
    /// Fraction of max health, in the 0 to 1 range for health between zero and max; it starts at 1,
    /// which means full.
    /// </summary>
    private float m_HealthTilingOffset = 1.0f;
    /// <summary>
    /// Last shield value seen, starting at 1; OnShieldValueChanged compares each new value against
    /// it before overwriting it, to detect the crossing of 1.
    /// </summary>
    private float m_ShieldTilingOffset = 1.0f;
    private bool m_ShowAbilityIcons = true;

    private Material[] m_HealthBarMaterials = null;
    private Material m_ShieldBarMaterial = null;
    /// <summary>
    /// Records whether the textures currently show the shield-active colours, so they are swapped
    /// only when Shield.IsActive flips.
    /// </summary>
    private bool m_IsShieldColor = false;

    private Transform m_CameraTransform = null;
    
    private GameObject m_GameObject = null;
    private Transform m_Transform = null;
    
    private UnitShielding m_UnitShielding = null;
    private Shield m_Shield = null;
    /// <summary>
    /// World-space offset from the unit, applied every LateUpdate because after Start the bar is no
    /// longer parented to the unit.
    /// </summary>
    private Vector3 m_OffsetToUnit;
    
    private CheckFrustum m_VisibilityChecker = null;
    private CheckFrustum m_UnitVisChecker = null;
    private bool m_IsBarVisible = false;
    private bool m_IsUnitVisible = false;
    private bool m_IsActive = false;
    
    private Animation m_HealFeedbackAnimation = null;

    /// <summary>
    /// The bar counts as visible if either its own frustum checker or the unit's reports it
    /// visible.
    /// </summary>
    private bool IsVisible
    {
        get { return m_IsUnitVisible || m_IsBarVisible; }
    }

    void Awake()
    {
        m_GameObject = gameObject;
        m_Transform = transform;
        m_CameraTransform = Camera.main.transform;

        if (m_HealthBarWithShieldNode != null)
        {
            m_HealFeedbackAnimation = m_HealthBarWithShieldNode.GetComponent<Animation>();
        }

        // Requires at least one health segment, and the first one must carry a CheckFrustum; that
        // checker drives OnBarVisibilityChanged.
        m_VisibilityChecker = m_HealthBarTransforms[0].GetComponent<CheckFrustum>();
        m_VisibilityChecker.VisibilityChangedEvent += OnBarVisibilityChanged;

        m_HealthBarMaterials = new Material[m_HealthBarTransforms.Length];
        for (int i = 0; i < m_HealthBarTransforms.Length; ++i)
        {
            // Reading renderer.material gives each segment its own material instance, so offsets
            // change one bar only; OnDestroy destroys these instances.
            m_HealthBarMaterials[i] = m_HealthBarTransforms[i].renderer.material;
        }
		
		if (m_ShieldBarTransform != null)
        {
            m_ShieldBarMaterial = m_ShieldBarTransform.renderer.material;
        }

        // Everything is assumed visible and active until Start reads the real visibility and the
        // events report changes.
        m_IsBarVisible = true;
        m_IsUnitVisible = true;
        m_IsActive = true;
    }

    void Start()
    {
        if (m_VisibilityChecker != null)
        {
            m_IsBarVisible = m_VisibilityChecker.Visible;
        }
        
        // This uses the original parent's name and has to run before the reparent further down.
        m_GameObject.name += "_of_" + m_Transform.parent.name;

        m_UnitShielding = m_Transform.GetFirstComponentInParents<UnitShielding>();
        if (m_UnitShielding != null)
        {
            m_UnitShielding.HealthBar = this;

            m_Shield = m_UnitShielding.Unit.Shield;

            //Set up offset to unit position in case it is not the same node the hp bar is attached to
            if (m_ResetPositionOffset)
            {
                m_OffsetToUnit = Vector3.zero;
            }
            else
            {
                // The offset has to be measured while the bar still sits in its spawned place;
                // once reparented, BillboardToCamera rebuilds the position from the unit's
                // position plus this offset.
                m_OffsetToUnit = m_Transform.position - m_UnitShielding.Transform.position; 
            }
            
            // Applies the current health once before subscribing, so the bar is correct even if no
            // change event ever fires.
            OnHealthChanged(0, m_UnitShielding.Health);
            m_UnitShielding.EventHealthChanged += OnHealthChanged;
            m_UnitShielding.EventUnitDied += OnUnitDied;
            m_UnitShielding.EventHealthDepleted += OnHealthDepleted;

            m_UnitShielding.Unit.OnUnitTargetabilityChanged += OnUnitTargetabilityChanged;
            if (IsPlayerUnit())
            {
                m_UnitShielding.Unit.OnUnitSelected += OnUnitSelected;

                // For the three listed classes, this chooses the shield-inactive texture and the
                // icon whose Animation drives the ability states, and hides the other two icons.
                switch (m_UnitShielding.Unit.AvailableUnit.m_UnitDefinition.m_Class.m_ClassIndex)
                {
                    case (int) AvailableClass.EClassIndex.WHEELED:
                        m_ShieldInactiveTexture = m_WheeledShieldInactiveTexture;
                        m_Animation = m_WheeledIcon.animation;
                        m_TrackedIcon.SetActive(false);
                        m_HoveringIcon.SetActive(false);
                        break;

                    case (int) AvailableClass.EClassIndex.TRACKED:
                        m_ShieldInactiveTexture = m_TrackedShieldInactiveTexture;
                        m_Animation = m_TrackedIcon.animation;
                        m_WheeledIcon.SetActive(false);
                        m_HoveringIcon.SetActive(false);
                        break;

                    case (int) AvailableClass.EClassIndex.HOVERING:
                        m_ShieldInactiveTexture = m_HoveringShieldInactiveTexture;
                        m_Animation = m_HoveringIcon.animation;
						m_TrackedIcon.SetActive(false);
						m_WheeledIcon.SetActive(false);
                        break;
                }
            }
            else
            {
                VehicleAnimations vehicleAnims = m_UnitShielding.gameObject.GetComponentInChildren<VehicleAnimations>();
                
                if (vehicleAnims != null)
                {
                    // Non-player units hand the Animation on this bar's own GameObject to the
                    // vehicle's VehicleAnimations.
                    vehicleAnims.SetHealthBarAnimation(animation);
                }
            }

            //Set all health bar segments to active
            foreach (Material hbMaterial in m_HealthBarMaterials)
            {
                hbMaterial.mainTexture = m_HealthActiveTexture;
            }

            if (m_Shield != null)
            {
                m_Shield.EventShieldValueChanged += OnShieldValueChanged;

                // The shield bar starts with the inactive texture; OnShieldValueChanged switches
                // it once the shield reports active.
                m_ShieldBarMaterial.mainTexture = m_ShieldInactiveTexture;

                if (m_HealthBarOnlyNode != null)
                {
                    m_HealthBarOnlyNode.SetActive(false);
                }
            }
            else
            {
                if (m_ShieldBarTransform != null)
                {
                    m_ShieldBarTransform.gameObject.SetActive(false);
                }

                if (m_HealthBarWithShieldNode != null)
                {
                    m_HealthBarWithShieldNode.SetActive(false);
                }
            }

            // The reparent happens after the offset and the name have been derived from the old
            // parent.
            m_Transform.parent = Mission.CurrentMission.DynamicObjectRoot;

            m_UnitVisChecker = m_UnitShielding.Unit.VisibilityChecker;
            if (m_UnitVisChecker != null)
            {
                m_UnitVisChecker.VisibilityChangedEvent += OnUnitVisibilityChanged;
                m_IsUnitVisible = m_UnitVisChecker.Visible;
            }
            else
            {
                // If the unit has no visibility checker, it counts as always visible, so the bar's
                // own checker alone decides nothing.
                m_IsUnitVisible = true;
            }
        }
        else
        {
            Debug.LogError("No UnitShielding found on HealthBar's parent!", this);
            // Deactivating here also triggers OnDisable, which skips the unit subscriptions
            // because m_UnitShielding is null.
            m_GameObject.SetActive(false);
        }
    }

    void Update()
    {
        // The ability icon state machine polls the animation each frame, because clip end is
        // detected only by isPlaying turning false.
        if (IsPlayerUnit())
        {
			bool isAnimationPlaying = false;
            
			if (m_AbilityIconAnimationState == EAbilityIconAnimationState.Activating)
			{
				isAnimationPlaying = m_Animation.isPlaying;
				
	            if (!isAnimationPlaying)
	            {
	                // When activation finishes while the unit is selected, pulsing chains on
	                // directly, so a selected unit's ready icon keeps pulsing.
	                if (m_SelectedSquadUnit)
	                {
						m_Animation.Play(m_AbilityIconPulseAnimation.name);
	                    m_AbilityIconAnimationState = EAbilityIconAnimationState.Pulsing;
	                }
	                else
	                {
	                    m_AbilityIconAnimationState = EAbilityIconAnimationState.Active;
	                }
	            }
        	}
			else if (m_AbilityIconAnimationState == EAbilityIconAnimationState.Deactivating)
			{
				isAnimationPlaying = m_Animation.isPlaying;

	            if (!isAnimationPlaying)
	            {
	                m_AbilityIconAnimationState = EAbilityIconAnimationState.Inactive;
	            }
        	}
		}
    }

    void LateUpdate()
    {
        // Repositioning is skipped while off screen; the bar snaps back to the unit on the first
        // visible frame.
        if (IsVisible)
        {
            BillboardToCamera();
        }
    }

    void OnDisable()
    {
        UnsubscribeEvents();
    }
    
    void OnDestroy()
    {
        // Materials are destroyed here because they are the instances created in Awake, which
        // nothing else owns.
        UnsubscribeEvents();

        foreach (Material hbMaterial in m_HealthBarMaterials)
        {
            Destroy(hbMaterial);
        }
        Destroy(m_ShieldBarMaterial);
    }

    //Take the camera's forward vector and try to set the health bar parallel to that
    void BillboardToCamera()
    {
        // The unit's position plus the stored offset keeps the bar attached even though it is
        // parented elsewhere.
        m_Transform.position = m_UnitShielding.Transform.position + m_OffsetToUnit;
        // The look target lies behind the bar along the camera's backward axis, so the bar's
        // forward axis becomes the camera's backward axis, and the camera's up keeps it from
        // rolling.
        m_Transform.LookAt(m_Transform.position + m_CameraTransform.rotation * Vector3.back, m_CameraTransform.up);
    }

    void SetHealthMaterialOffset()
    {
        foreach (Material hbMaterial in m_HealthBarMaterials)
        {
            // This shifts the texture by half the missing fraction; for example 30 of 100 health
            // gives 0.3 and an offset of 0.35, full health gives 0, and zero health gives 0.5.
            hbMaterial.mainTextureOffset = new Vector2(0.5f - (m_HealthTilingOffset / 2.0f), 0.0f);
        }
    }

    void SetShieldMaterialOffset()
    {
        // Same mapping as for health; for example a shield value of 0.6 gives an offset of 0.2.
        m_ShieldBarMaterial.mainTextureOffset = new Vector2(0.5f - (m_ShieldTilingOffset / 2.0f), 0.0f);
    }

    void UnsubscribeEvents()
    {
        if (m_VisibilityChecker != null)
        {
            m_VisibilityChecker.VisibilityChangedEvent -= OnBarVisibilityChanged;
        }
       
        if (m_UnitVisChecker != null)
        {
            m_UnitVisChecker.VisibilityChangedEvent -= OnUnitVisibilityChanged;
        }
        
        if (m_UnitShielding != null)
        {
            m_UnitShielding.EventHealthChanged -= OnHealthChanged;
            m_UnitShielding.EventUnitDied -= OnUnitDied;
            m_UnitShielding.EventHealthDepleted -= OnHealthDepleted;
            m_UnitShielding.Unit.OnUnitTargetabilityChanged -= OnUnitTargetabilityChanged;
            m_UnitShielding.Unit.OnUnitSelected -= OnUnitSelected;
        }

        if (m_Shield != null)
        {
            m_Shield.EventShieldValueChanged -= OnShieldValueChanged;
        }
    }

    void OnHealthDepleted(int oldHealth, UnitShielding.HealthDepletedEventArgs eventArgs)
    {
        // Depletion is shown as health zero, which sets the offset to 0.5.
        OnHealthChanged(oldHealth, 0);
    }

    void OnHealthChanged(int oldHealth, int newHealth)
    {
        // The cast avoids integer division; for example 75 of 150 gives 0.5.
        m_HealthTilingOffset = (float)newHealth / m_UnitShielding.MaxHealth;

        // While hidden or untargetable, only the fraction is stored; the visibility and
        // targetability handlers apply it later.
        if (IsVisible && m_IsActive)
        {
            SetHealthMaterialOffset();
        }
    }

    void OnUnitTargetabilityChanged(Unit.EUnitTargetableState targetableState) 
    { 
        m_IsActive = targetableState != Unit.EUnitTargetableState.UNTARGETABLE;

        // This toggles only the direct children, so the HealthBar component and its GameObject
        // stay active and keep receiving events.
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(m_IsActive);
        }

        if (m_IsActive && IsVisible)
        {
            // Offsets were not applied while the unit was untargetable, so the stored fractions
            // are pushed now.
            SetHealthMaterialOffset();

            if (m_Shield != null)
            {
                SetShieldMaterialOffset();
            }
        }
    }

    void OnUnitDied(UnitShielding unitShielding)
    {
        m_GameObject.SetActive(false);
    }

    void OnShieldValueChanged(float shieldValue)
    {
        //there are inbetween changes where this function is called but noting changes
        if (m_ShieldTilingOffset == shieldValue)
        {
            return;
        }

        if (IsPlayerUnit())
        {
            if (m_ShowAbilityIcons)
            {
                // Reaching 1 or more starts activation; dropping below 1 from 1 or more starts
                // deactivation. For example 1.0 then 0.6 deactivates, and 0.6 then 1.0 activates;
                // 0.4 then 0.6 does neither.
                if (shieldValue >= 1.0f)
                {
                    SetAbilityIconActivating();
                }
                else if (m_ShieldTilingOffset >= 1.0f)
                {
                    SetAbilityIconDeactivating();
                }
            }
        }

        // This is assigned only after the crossing test above, which needs the previous value.
        m_ShieldTilingOffset = shieldValue;

        if (m_Shield != null && IsVisible && m_IsActive)
        {
            SetShieldMaterialOffset();
        }

        bool shieldIsActive = m_Shield.IsActive;
        // While the shield is active, the health segments take the inactive texture and the shield
        // bar takes the active one; the reverse happens when the shield goes inactive.
        if (shieldIsActive && !m_IsShieldColor) //for optimaztion only repaint if shield color has changed
        {
            foreach (Material currMaterial in m_HealthBarMaterials)
            {
                currMaterial.mainTexture = m_HealthInactiveTexture;
            }
            m_ShieldBarMaterial.mainTexture = m_ShieldActiveTexture;

        }
        else if (!shieldIsActive && m_IsShieldColor)
        {
            foreach (Material currMaterial in m_HealthBarMaterials)
            {
                currMaterial.mainTexture = m_HealthActiveTexture;
            }
            m_ShieldBarMaterial.mainTexture = m_ShieldInactiveTexture;
        }
        m_IsShieldColor = shieldIsActive;
    }

	private void SetAbilityIconActivating()
	{
		// The sound plays only when the unit is targetable, but the animation and state change
		// happen either way.
		if (m_IsActive)
		{
			m_AudioPlayer.Play();
		}

		m_Animation.Play(m_AbilityIconActivateAnimation.name);
        m_AbilityIconAnimationState = EAbilityIconAnimationState.Activating;
	}

    private void SetAbilityIconDeactivating()
	{
        m_Animation.Play(m_AbilityIconDeactivateAnimation.name);
        m_AbilityIconAnimationState = EAbilityIconAnimationState.Deactivating;
	}
	
    void OnBarVisibilityChanged(bool visible)
    {
        // Offsets are re-applied only on the change from fully hidden to visible, since updates
        // made while hidden were stored but not drawn.
        bool wasVisible = IsVisible;
        m_IsBarVisible = visible;
        if (!wasVisible && IsVisible)
        {
            SetHealthMaterialOffset();

            if (m_Shield != null)
            {
                SetShieldMaterialOffset();
            }
        }
    }

    void OnUnitVisibilityChanged(bool visible)
    {
        bool wasVisible = IsVisible;
        m_IsUnitVisible = visible;
        if (!wasVisible && IsVisible)
        {
            SetHealthMaterialOffset();

            if (m_Shield != null)
            {
                SetShieldMaterialOffset();
            }
        }
    }

    bool IsPlayerUnit()
    {
        return (m_UnitShielding.Unit.Faction == Unit.EFaction.PLAYER);
    }

    void OnUnitSelected(bool selected)
    {
        m_SelectedSquadUnit = selected;
        
        if (selected)
        {
            if (m_AbilityIconAnimationState == EAbilityIconAnimationState.Active)
            {
                m_Animation.Play(m_AbilityIconPulseAnimation.name);
                m_AbilityIconAnimationState = EAbilityIconAnimationState.Pulsing;
            }
        }
        else if (m_AbilityIconAnimationState == EAbilityIconAnimationState.Pulsing)
        {
            // Rewinding every clip to time zero and sampling before stopping leaves the icon in
            // its first-frame pose instead of frozen mid-pulse.
            foreach (AnimationState state in m_Animation)
            {
                state.time = 0.0f;
            }
            m_Animation.Sample();
            m_Animation.Stop();
            
            m_AbilityIconAnimationState = EAbilityIconAnimationState.Active;
        }
    }

    public void OnUnitHeal()
    {
        if (IsPlayerUnit())
        {
            if (m_HealFeedbackAnimation != null)
            {
                // Heal feedback plays only for player units that have a bar with a shield node,
                // since the Animation is taken from that node in Awake.
                m_HealFeedbackAnimation.Play();
            }
        }
    }
	
	public bool TutorialIsPlayerUnit()
	{
		return IsPlayerUnit();	
	}
    
    public void TutorialEnableSquadAbilityIcons(bool enable)
    {
        m_ShowAbilityIcons = enable;
        // With a full shield, this replays the activation or the deactivation; below full it only
        // sets the flag that gates the icons in OnShieldValueChanged.
        if (m_ShieldTilingOffset >= 1.0f)
        {
            if (enable)
            {
                SetAbilityIconActivating();
            }
            else
            {
                SetAbilityIconDeactivating();
            }
        }
    }
	
	public void TutorialSetShieldBar(bool active)
    {
        if (active)
        {
            // This swaps only the shield texture and leaves the health segments and
            // m_IsShieldColor unchanged.
            m_ShieldBarMaterial.mainTexture = m_ShieldActiveTexture;
        }
        else
        {
            m_ShieldBarMaterial.mainTexture = m_ShieldInactiveTexture;
        }
    }
    
    public void TutorialUpdateHealthBar(int oldhealth, int newHealth)
    {
        // This goes through the normal handler, so the same visibility and targetability gating
        // applies.
        OnHealthChanged(oldhealth, newHealth);
    }
}
