/*
 * Serializable data listing groups of lights, each under a lightmap name with an integer index
 * offset; it has no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class LightmapSetup : MonoBehaviour
{
    [System.Serializable]
    public sealed class LightCollection
    {
        public string m_LightmapName;
        public int m_LightmapIndexOffset;
        public List<Light> m_Lights;
    }

    public List<LightCollection> m_LightCollections;
}
