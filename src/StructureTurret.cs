/*
 * Sets up a turret that fights for the enemy faction and ties whether it can act to its district's
 * generator. OnInit picks a district-specific model by placement index, mounts it on the socket
 * and initialises the TurretManager with the definition's damage. Awake subscribes to the
 * player-base-loaded event. In attack mode that handler disables the turret, leaving it
 * untargetable and impervious, and subscribes to the generator's destruction to switch it to its
 * destroyed disabled form. TryEnableTurret lifts the disabled state only while a generator exists
 * and is alive.
 */
using UnityEngine;
using System;

public class StructureTurret : Structure
{
    /// <summary>
    /// One targeting behaviour, the highest-health-target type, is fetched once and shared by every
    /// turret instance.
    /// </summary>
    private static readonly TargetingBehaviour s_TargetingBehaviour = AvailableTargetingBehaviours.Get( AvailableTargetingBehaviours.EBehaviourType.EngageHighestHealthTarget );

    [SerializeField] private AIController m_AIController;
    [SerializeField] private TurretManager m_TurretManager;
    [SerializeField] private GameObject[] m_DistrictSpecificTurretPrefabs;
    [SerializeField] private GameObject[] m_DistrictSpecificDestroyedTurretPrefabs;
    [SerializeField] private Transform m_TurretPlacementSocket;
    [SerializeField] private Turret m_TurretLogicPrefab;
    [SerializeField] private TurretManager.TurretsDefinition m_TurretsDefinition;


    private Collider m_TurretCollider;
    private DistrictSpecificTurret m_DistrictSpecificTurret;


    protected override GameObject DestroyedPrefab
    {
        // Placement index 1 selects element 0, so these prefab arrays are read from one and the
        // placement index must be at least 1.
        get { return m_DistrictSpecificDestroyedTurretPrefabs[ Placement.Index - 1 ]; }
    }

    private GameObject TurretPrefab
    {
        get { return m_DistrictSpecificTurretPrefabs[ Placement.Index - 1 ]; }
    }


    protected override void Awake()
    {
        base.Awake();

        PlayerBase.OnPlayerBaseLoaded += this.OnPlayerBaseLoaded;

        m_TurretCollider = collider;
    }

    protected override void OnInit( StructurePlacement a_StructurePlacement, PlayerBase.EUsage a_Usage )
    {
        GameObject prefab = TurretPrefab;
        GameObject instance = ( GameObject )GameObject.Instantiate( prefab );

        m_DistrictSpecificTurret = instance.GetComponent<DistrictSpecificTurret>();

        instance.transform.parent = m_TurretPlacementSocket;
        instance.transform.localPosition = Vector3.zero;

        // The structure takes the rotation the new instance was created with, and the instance's
        // local rotation is then cleared so it sits aligned with its socket.
        transform.rotation = instance.transform.rotation;
        instance.transform.localRotation = Quaternion.identity;

        m_AIController.TargetingBehaviour = s_TargetingBehaviour;

        // The definition's damage is copied into the turret definition before TurretManager.Init
        // reads it, and ShowContextUI later reports this copied value.
        m_TurretsDefinition.m_DPS = Definition.m_Damage;
        m_TurretManager.Init( m_TurretPlacementSocket, m_TurretLogicPrefab, m_TurretsDefinition, global::Unit.EFaction.ENEMY );
    }

    public void TryEnableTurret()
    {
        Structure generator = FindGenerator();

        if ( generator  != null && generator.UnitShielding.IsDead == false )
        {
            if ( m_AIController.TargetingEnabled == false )
            {
                m_AIController.EnableTargeting();
            }

            if ( m_HealthBarInstance != null )
            {
                m_HealthBarInstance.gameObject.SetActive( true );
            }

            SetLightsOn( true );

            Unit.SetUnitTargetable();
            UnitShielding.DamageReceiveMode = global::UnitShielding.EDamageReceiveMode.DAMAGE;
        }
    }

    /// <summary>
    /// With a_GeneratorDestroyed false, the turret keeps its health bar and lights but cannot aim,
    /// be targeted or take damage. With true, the AI object is deactivated, the health bar and
    /// lights are hidden, and the model takes its disabled orientation.
    /// </summary>
    private void DisableTurret( bool a_GeneratorDestroyed )
    {
        if ( a_GeneratorDestroyed && m_AIController != null )
        {
            m_AIController.gameObject.SetActive( false );
        }

        if ( m_AIController.TargetingEnabled )
        {
            m_AIController.DisableTargeting();
        }

        if ( m_HealthBarInstance != null )
        {
            m_HealthBarInstance.gameObject.SetActive( !a_GeneratorDestroyed );
        }

        SetLightsOn( !a_GeneratorDestroyed );

        if ( a_GeneratorDestroyed && m_DistrictSpecificTurret != null )
        {
            m_DistrictSpecificTurret.ApplyDisabledOrientation();
        }

        Unit.SetUnitUntargetable();
        UnitShielding.DamageReceiveMode = global::UnitShielding.EDamageReceiveMode.IMPERVIOUS;
    }

    private void OnPlayerBaseLoaded( PlayerBase.EUsage a_Usage )
    {
        if ( a_Usage == PlayerBase.EUsage.AttackMode )
        {
            Structure generator = FindGenerator();

            DisableTurret( false );

            // The district may have no generator; then nothing is wired here.
            if ( generator != null )
            {
                generator.OnStructureDestroyed += ()=>
                    {
                        DisableTurret( true );
                    };
            }
        }
    }

    public override Vector3 Centre
    {
        get { return m_TurretCollider.bounds.center; }
    }

    private Structure FindGenerator()
    {
        PlayerBase playerBase = PlayerBase.GetPlayerBase();
        // The result is whatever FindStructure writes to its out argument, and both callers check
        // it for null before use.
        District district = playerBase.Districts[ Placement.Index ];

        Structure structure;
        district.FindStructure( GameData.EStructureType.Generator, out structure );

        return structure;
    }

    private void SetLightsOn( bool a_Active )
    {
        if ( m_DistrictSpecificTurret != null )
        {
            m_DistrictSpecificTurret.SetNodesToHideWhenDisabledActive( a_Active );
        }
    }

    public override void ShowContextUI( UIPanel a_Panel, EContextUIMode a_Mode, BaseEditorHudScreen.EBaseMode a_BaseEditorMode )
    {
        if ( m_ContextUI != null )
        {
            m_ContextUI.SetLabels( Definition.m_Level, UICommon.GetUIAttackValue( m_TurretsDefinition.m_DPS ), UIDefenseValue, false );
            m_ContextUI.Show( a_Panel, this, a_BaseEditorMode );
        }
    }
}
