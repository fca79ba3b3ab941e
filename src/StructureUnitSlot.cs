/*
 * Turns a structure into a unit slot whose behaviour component is added at init time. OnInit
 * derives a slot ID from the district and placement index. Mandatory slots get an
 * EnemyStandoffSlot and, in editor mode, an HQ model chosen by squad unit index, while other slots
 * get a plain UnitSlot. Every slot is turned to face the nearest road, and again after each valid
 * move. The context UI appears only once the slot holds a unit.
 */
using UnityEngine;
using System;

public sealed class StructureUnitSlot : Structure
{
    [SerializeField] private StructureContextUIComposite m_FilledContextUIPrefab;

    [SerializeField] private GameObject m_UnitSlotNode;

    [SerializeField] private GameObject m_ModelHQSlot01;
    [SerializeField] private GameObject m_ModelHQSlot02;
    [SerializeField] private GameObject m_ModelHQSlot03;


    private UnitSlot m_UnitSlot;

    private StructureContextUIComposite m_FilledContextUI;

    public UnitSlot UnitSlot
    {
        get { return m_UnitSlot; }
    }

    protected override void Awake()
    {
        base.Awake();

        if ( m_UnitSlotNode == null )
        {
            // Without an assigned node, the slot component goes onto this object itself.
            m_UnitSlotNode = gameObject;
        }
    }

    protected override void OnInit( StructurePlacement a_StructurePlacement, PlayerBase.EUsage a_Usage )
    {
        int id = BaseEditorFunctions.GetUnitSlotID( DistrictID, a_StructurePlacement.Index );

        if ( a_Usage == PlayerBase.EUsage.EditorMode && m_FilledContextUIPrefab != null )
        {
            m_FilledContextUI = ( StructureContextUIComposite )GameObject.Instantiate( m_FilledContextUIPrefab );
            m_FilledContextUI.Hide();

            m_FilledContextUI.transform.parent = transform;
        }

        if ( BaseEditorFunctions.IsMandatoryUnitSlot( id ) )
        {
            m_UnitSlot = m_UnitSlotNode.AddComponent<EnemyStandoffSlot>();

            if ( a_Usage == PlayerBase.EUsage.EditorMode )
            {
                GameObject modelHQSlot = null;

                int squadUnitIndex = BaseEditorFunctions.GetSquadUnitIndexForUnitSlot( id );

                // Squad unit indices 0, 1 and 2 select the three HQ models; any other index leaves
                // modelHQSlot null, so no model is made.
                switch ( squadUnitIndex )
                {
                    case 0:
                        modelHQSlot = m_ModelHQSlot01;
                        break;

                    case 1:
                        modelHQSlot = m_ModelHQSlot02;
                        break;

                    case 2:
                        modelHQSlot = m_ModelHQSlot03;
                        break;
                }

                if ( modelHQSlot != null )
                {
                    // The HQ model is created at the current pose of Model and parented to the
                    // structure so it moves with it.
                    GameObject slot = ( GameObject )GameObject.Instantiate( modelHQSlot, Model.transform.position, Model.transform.rotation );
                    slot.transform.parent = transform;
                }
            }
        }
        else
        {
            m_UnitSlot = m_UnitSlotNode.AddComponent<UnitSlot>();
        }

        m_UnitSlot.SlotID = id;

        OrientateToClosestRoad();
    }

    private void OrientateToClosestRoad()
    {
        Vector3 closestRoadPosition = m_District.GetClosestRoadPositionForGridCoordinates( GridPosition );
        // The rotation looks from the slot's own position toward the closest road point for the
        // structure's grid position; only the slot rotation changes, not the transform.
        m_UnitSlot.SlotRotation = Quaternion.LookRotation( (closestRoadPosition - m_UnitSlot.transform.position) );
    }

    public override void OnMove( bool a_IsValidPosition )
    {
        if ( a_IsValidPosition )
        {
            OrientateToClosestRoad();
        }
    }

    public override void ShowContextUI( UIPanel a_Panel, EContextUIMode a_Mode, BaseEditorHudScreen.EBaseMode a_BaseEditorMode )
    {
        if ( m_UnitSlot.HasUnitSet )
        {
            IStructureContextUI contextUI = null;

            switch ( a_Mode )
            {
                // Any mode other than Minimal falls through to the filled panel, so both the
                // Default case and unknown values use it.
                default:
                case EContextUIMode.Default:
                    contextUI = m_FilledContextUI;
                    break;

                case EContextUIMode.Minimal:
                    contextUI = m_ContextUI;
                    break;
            }

            // The panel is shown first, and its labels and stats are filled in afterwards from the
            // slot's unit info.
            contextUI.Show( a_Panel, this, a_BaseEditorMode );

            AvailableUnit unit = m_UnitSlot.UnitInfo;
            {
                contextUI.SetLabels( unit.Level, unit.UIAttackValue, unit.UIDefenseValue, false );
                contextUI.SetUnitStatsAndRarity( unit.UIAttackBonus, unit.UIDefenseBonus, unit.m_UnitDefinition.m_Class.GetRarityIcon( unit.Rarity ) );
            }
        }
    }

    public override void HideContextUI()
    {
        base.HideContextUI();

        if ( m_FilledContextUI != null )
        {
            m_FilledContextUI.Hide();
        }
    }

    protected override void DestroyContextUI()
    {
        base.DestroyContextUI();

        if ( m_FilledContextUI != null )
        {
            GameObject.Destroy( m_FilledContextUI.CachedGameObject );
            m_FilledContextUI = null;
        }
    }
}
