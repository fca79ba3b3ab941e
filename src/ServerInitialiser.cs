/*
 * A Unity component holding the settings that ServerAPI.CreateInstance reads: whether to use local
 * player data, the server URL, and an optional identifier override. The fields are serialized but
 * hidden from the default inspector, and they are changed through the properties.
 */
using UnityEngine;
using System;

public class ServerInitialiser : MonoBehaviour
{
    [HideInInspector]
    [SerializeField]
    private bool m_UseLocalPlayerData = false;
    [HideInInspector]
    [SerializeField]
    private String m_ServerURL;

    [SerializeField]
    [HideInInspector]
    private String m_OverrideServerIdentifierString;

    public Boolean UseLocalPlayerData
    {
        get
        {
            return m_UseLocalPlayerData;
        }
        set
        {
            m_UseLocalPlayerData = value;
        }
    }

    public String ServerURL
    {
        get
        {
            return m_ServerURL;
        }
        set
        {
            m_ServerURL = value;
        }
    }

    public String ServerIdentifier
    {
        get
        {
            // A null or empty override falls back to the server URL, so the identifier equals the
            // URL unless an override is set.
            if(!String.IsNullOrEmpty(m_OverrideServerIdentifierString))
            {
                return m_OverrideServerIdentifierString;
            }
            else
            {
                return m_ServerURL;
            }
        }
    }

    public String OverrideServerIdentifier
    {
        set
        {
            m_OverrideServerIdentifierString = value;
        }
    }
}
