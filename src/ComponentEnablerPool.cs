using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene singleton holding pre-instantiated hierarchies (the ComponentEnablers under it) by id.
/// They start hidden; their users enable them.
/// </summary>
public class ComponentEnablerPool : MonoBehaviour
{
	private static ComponentEnablerPool s_Instance;

	private readonly Dictionary<string, ComponentEnabler> m_Enablers = new Dictionary<string, ComponentEnabler>();

	public static bool TryGetInstance(out ComponentEnablerPool a_Instance)
	{
		a_Instance = s_Instance;
		return a_Instance != null;
	}

	private void Awake()
	{
		s_Instance = this;
		foreach (ComponentEnabler enabler in GetComponentsInChildren<ComponentEnabler>(true))
		{
			m_Enablers[enabler.Id] = enabler;
			enabler.Init();
			enabler.Disable();
		}
	}

	private void OnDestroy()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
		}
	}

	/// <summary>The hierarchy registered under a_Id, or null.</summary>
	public ComponentEnabler GetComponentEnabler(string a_Id)
	{
		ComponentEnabler enabler;
		m_Enablers.TryGetValue(a_Id, out enabler);
		return enabler;
	}
}
