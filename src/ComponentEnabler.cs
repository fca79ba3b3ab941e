using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows and hides a pre-instantiated hierarchy by switching its renderers and behaviours on and
/// off, without deactivating its objects. Found by its id in the ComponentEnablerPool.
/// </summary>
public class ComponentEnabler : MonoBehaviour
{
	[SerializeField] private string m_Id = string.Empty;

	private readonly List<Renderer> m_Renderers = new List<Renderer>();
	private readonly List<Behaviour> m_Behaviours = new List<Behaviour>();
	private bool m_Initialised;
	private bool m_Enabled = true;

	public string Id
	{
		get { return m_Id; }
	}

	/// <summary>True unless Disable was called last.</summary>
	public bool Enabled
	{
		get { return m_Enabled; }
	}

	/// <summary>
	/// Collects the renderers and behaviours under this object (inactive ones included) that are
	/// switched on at the first call; Enable and Disable switch those.
	/// </summary>
	public virtual void Init()
	{
		if (m_Initialised)
		{
			return;
		}
		foreach (Renderer childRenderer in GetComponentsInChildren<Renderer>(true))
		{
			if (childRenderer.enabled)
			{
				m_Renderers.Add(childRenderer);
			}
		}
		foreach (Behaviour behaviour in GetComponentsInChildren<Behaviour>(true))
		{
			if (behaviour.enabled && !(behaviour is ComponentEnabler))
			{
				m_Behaviours.Add(behaviour);
			}
		}
		m_Initialised = true;
	}

	protected virtual void Start()
	{
		if (!m_Initialised)
		{
			Init();
		}
	}

	public virtual void Enable()
	{
		SetSwitchedOn(true);
		m_Enabled = true;
	}

	public virtual void Disable()
	{
		SetSwitchedOn(false);
		m_Enabled = false;
	}

	private void SetSwitchedOn(bool a_On)
	{
		foreach (Renderer childRenderer in m_Renderers)
		{
			if (childRenderer != null)
			{
				childRenderer.enabled = a_On;
			}
		}
		foreach (Behaviour behaviour in m_Behaviours)
		{
			if (behaviour != null)
			{
				behaviour.enabled = a_On;
			}
		}
	}
}
