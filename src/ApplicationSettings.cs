/*
 * Holds the first instance's serialized bundle version and identifier behind static properties,
 * which return an empty string until an instance has woken; any later copy destroys its own
 * GameObject in Awake.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ApplicationSettings : MonoBehaviour
{    
    private static ApplicationSettings ms_Instance = null;

    [SerializeField]
    [HideInInspector]
    private string m_BundleVersion;

    [SerializeField]
    [HideInInspector]
    private string m_BundleIdentifier;

    public static string BundleVersion { get { return ms_Instance != null ? ms_Instance.m_BundleVersion : string.Empty; } }
    public static string BundleIdentifier { get { return ms_Instance != null ? ms_Instance.m_BundleIdentifier : string.Empty; } }

	void Awake () 
    {	
		if(ms_Instance != null)
        {
            Destroy(gameObject);
	    }
        else
        {
            DontDestroyOnLoad(gameObject);
            ms_Instance = this;
        }
	}
}
