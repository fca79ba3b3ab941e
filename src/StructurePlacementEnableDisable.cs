/*
 * Shows or hides its GameObject depending on whether a placement state appears in the serialized
 * m_EnableForStates list. A null list matches nothing, so the object is hidden for every state. In
 * the editor, OnValidate walks up the parent chain looking for other instances of this component
 * and compares their state lists with this one's.
 */
using UnityEngine;
using System;

public class StructurePlacementEnableDisable : MonoBehaviour
{
	[SerializeField] private StructureInfo.EStructurePlacementState[] m_EnableForStates;

    public void UpdateForState(StructureInfo.EStructurePlacementState a_StructurePlacementState)
    {
        // Deactivating this object also hides any nested instances, whatever their own lists
        // contain.
        gameObject.SetActive(Contains(a_StructurePlacementState));
    }

    private bool Contains(StructureInfo.EStructurePlacementState a_StructurePlacementState)
    {
        if (m_EnableForStates == null)
        {
            return false;
        }

        foreach (var s in m_EnableForStates)
        {
            if (s == a_StructurePlacementState)
            {
                return true;
            }
        }

        return false;
    }

    // For Editor use only!! Very rough function just to stop accidental correct setup down a bad direction.
    private void OnValidate()
    {
        Transform theObject = gameObject.transform.parent;
        bool valid = true;
        while (theObject != null && valid)
        {
            StructurePlacementEnableDisable lastObject = theObject.gameObject.GetComponent<StructurePlacementEnableDisable>();
            if (lastObject != null)
            {
                foreach (var s in m_EnableForStates)
                {
                    if (!lastObject.Contains(s))
                    {
                        valid = false;
                        break;
                    }
                }
            }

            theObject = theObject.parent;
        }
    }
}
