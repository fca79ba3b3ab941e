/*
 * A road block structure that subscribes to its trigger in Awake. When a collider carrying a
 * UnitShielding enters, it damages that unit by the definition's damage and then deals itself
 * int.MaxValue damage.
 */
using UnityEngine;

public class StructureRoadBlock : Structure
{
    [SerializeField] private UnitShielding m_RoadBlockUnitShielding;
    [SerializeField] private TriggerEventProvider m_TriggerEventProvider;

    protected override void Awake()
    {
        base.Awake();

        m_TriggerEventProvider.OnTriggerEntered += this.TriggeredByPlayer;
    }

    private void TriggeredByPlayer( Collider a_Collider )
    {
        UnitShielding unitShielding = a_Collider.GetUnitShielding();
        if ( unitShielding != null )
        {
            // The definition damage is scaled by UIHPToHealthRatio and rounded to the nearest
            // whole value before it is applied.
            unitShielding.ReceiveDamage( Mathf.RoundToInt( Definition.m_Damage * GameData.GameValues.UIHPToHealthRatio ), true ); // Hurt the player
            m_RoadBlockUnitShielding.ReceiveDamage( int.MaxValue, false ); // Self-destruct
        }
    }
    
    public override void ShowContextUI( UIPanel a_Panel, EContextUIMode a_Mode, BaseEditorHudScreen.EBaseMode a_BaseEditorMode )
    {
        if ( m_ContextUI != null )
        {
            m_ContextUI.SetLabels( Definition.m_Level, UICommon.GetUIAttackValue( Definition.m_Damage ), UIDefenseValue, false );
            m_ContextUI.Show( a_Panel, this, a_BaseEditorMode );
        }
    }
}
