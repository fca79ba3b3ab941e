// Stand-in of the Unity engine (see README): finding and calling scripts' messages by name, public or not,
// as Unity does; internal to the stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Reflection lookup of script methods by name (cached per type).</summary>
	internal static class Messages
	{
		private static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		private static MethodInfo[] Find(Type a_Type, string a_Name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!s_Cache.TryGetValue(a_Type, out byName))
			{
				byName = new Dictionary<string, MethodInfo[]>();
				s_Cache[a_Type] = byName;
			}
			MethodInfo[] methods;
			if (!byName.TryGetValue(a_Name, out methods))
			{
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = a_Type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == a_Name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
						{
							list.Add(m);
						}
					}
				}
				methods = list.ToArray();
				byName[a_Name] = methods;
			}
			return methods;
		}

		public static bool Has(Type a_Type, string a_Name)
		{
			return Find(a_Type, a_Name).Length > 0;
		}

		/// <summary>Calls the named method: the one-parameter form when a value is given and fits, else the parameterless one.
		/// Returns the method's result; exceptions are logged.</summary>
		public static object Invoke(MonoBehaviour a_Target, string a_Name, object a_Value)
		{
			bool found;
			return Invoke(a_Target, a_Name, a_Value, out found);
		}

		public static object Invoke(MonoBehaviour a_Target, string a_Name, object a_Value, out bool a_Found)
		{
			a_Found = false;
			MethodInfo[] methods = Find(a_Target.GetType(), a_Name);
			MethodInfo chosen = null;
			foreach (MethodInfo m in methods)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && a_Value != null && ps[0].ParameterType.IsInstanceOfType(a_Value))
				{
					chosen = m;
					break;
				}
			}
			if (chosen == null)
			{
				foreach (MethodInfo m in methods)
				{
					if (m.GetParameters().Length == 0)
					{
						chosen = m;
						break;
					}
				}
			}
			if (chosen == null && methods.Length > 0)
			{
				chosen = methods[0];
			}
			if (chosen == null)
			{
				return null;
			}
			a_Found = true;
			object[] args;
			if (chosen.GetParameters().Length == 0)
			{
				args = new object[0];
			}
			else
			{
				Type pt = chosen.GetParameters()[0].ParameterType;
				args = new object[] { a_Value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
			}
			try
			{
				return chosen.Invoke(a_Target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		/// <summary>Delivers a message to every script on the object; a coroutine result is started. True when one received it.</summary>
		public static bool Send(GameObject a_GameObject, string a_Name, object a_Value)
		{
			bool received = false;
			foreach (Component c in a_GameObject.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed)
				{
					continue;
				}
				bool found;
				object result = Invoke(mb, a_Name, a_Value, out found);
				received |= found;
				IEnumerator routine = result as IEnumerator;
				if (routine != null)
				{
					Coroutines.Start(mb, routine, null);
				}
			}
			return received;
		}
	}
}
