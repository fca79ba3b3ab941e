// Stand-in of the audio toolkit plugin (see README): its RegisteredComponentController, a small replacement written
// from src's callers (LoadLevelUtil.StopAllAudio lists every AudioObject).
using System;
using System.Collections.Generic;

/// <summary>
/// Keeps the live components that registered themselves, by the base type they name.
/// </summary>
public static class RegisteredComponentController
{
	private static readonly Dictionary<Type, List<IRegisteredComponent>> s_Components = new Dictionary<Type, List<IRegisteredComponent>>();

	internal static void Register(IRegisteredComponent a_Component)
	{
		Type type = a_Component.GetRegisteredComponentBaseClassType();
		List<IRegisteredComponent> components;
		if (!s_Components.TryGetValue(type, out components))
		{
			components = new List<IRegisteredComponent>();
			s_Components.Add(type, components);
		}
		if (!components.Contains(a_Component))
		{
			components.Add(a_Component);
		}
	}

	internal static void Unregister(IRegisteredComponent a_Component)
	{
		List<IRegisteredComponent> components;
		if (s_Components.TryGetValue(a_Component.GetRegisteredComponentBaseClassType(), out components))
		{
			components.Remove(a_Component);
		}
	}

	/// <summary>
	/// Every registered component of base type T, in order of registration.
	/// </summary>
	public static T[] GetAllOfType<T>() where T : IRegisteredComponent
	{
		List<IRegisteredComponent> components;
		if (!s_Components.TryGetValue(typeof(T), out components))
		{
			return new T[0];
		}
		return components.ConvertAll(a_Component => (T)a_Component).ToArray();
	}
}
