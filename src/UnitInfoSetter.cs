/*
 * On Awake, picks one of the serialized unit IDs at random (Random.Range excludes the integer
 * upper bound) and looks up its definition. It then builds a unit with the configured level and
 * offsets for the sibling UnitInfo. An unknown ID leaves UnitInfo unset.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(UnitInfo))]
public class UnitInfoSetter : MonoBehaviour
{
    [SerializeField]
    private int[] m_UnitID = null;

    [SerializeField]
    private int m_AttackOffset = 0;

    [SerializeField]
    private int m_DefenseOffset = 0;

    [SerializeField]
    private int m_Level = 1;

    void Awake()
    {
        int index = UnityEngine.Random.Range( 0, m_UnitID.Length );
    
        GameData.UnitDefinition unitDef;
        bool unitFound = GameData.FindUnitDefinitionForUnitID( m_UnitID[ index ], out unitDef );
        if ( unitFound )
        {
            AvailableUnit unit = AvailableUnit.CreateWithLevel( unitDef, m_Level, m_AttackOffset, m_DefenseOffset, -1 );
            gameObject.GetComponent < UnitInfo > ().SetUnit( unit );
        }
    }
}
