/*
 * Holds two serialized lists hidden from the inspector: level name strings and default level
 * indices. Levels returns a fresh array copy, while DefaultLevelIndices returns the live list
 * itself.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class LevelLoader : MonoBehaviour
{
    [HideInInspector]
    public List<string> levels = new List<string>();
    [SerializeField, HideInInspector]
    private List<int> m_DefaultLevelIndices = new List<int>();

    public string[] Levels
    {
        get
        {
            return levels.ToArray();
        }
    }

    public List<int> DefaultLevelIndices
    {
        get
        {
            return m_DefaultLevelIndices;
        }
    }
}
