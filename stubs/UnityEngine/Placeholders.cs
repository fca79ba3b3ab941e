// Stand-in of the Unity engine (see README): blank placeholders for the scene content and art that do not exist
// here; internal to the stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>For scripts of a built scene or an instantiated prefab: each serialized GameObject or Component reference
	/// still null (unless its prefab sets it to null: None) gets a blank child GameObject named after the field (carrying
	/// that component); such arrays and lists become empty, strings empty, [Serializable] class fields new instances
	/// (filled the same way).</summary>
	internal static class Placeholders
	{
		private const int c_MaxDepth = 1;

		/// <summary>The references that a prefab sets to null (None in Unity), by script or [Serializable] instance.</summary>
		private static readonly ConditionalWeakTable<object, HashSet<string>> s_None = new ConditionalWeakTable<object, HashSet<string>>();

		public static void MarkNone(object a_Target, string a_Field)
		{
			s_None.GetOrCreateValue(a_Target).Add(a_Field);
		}

		/// <summary>A copy keeps the original's None references.</summary>
		public static void CopyNone(object a_Original, object a_Copy)
		{
			HashSet<string> none;
			if (s_None.TryGetValue(a_Original, out none) && !a_Copy.GetType().IsValueType)
			{
				s_None.AddOrUpdate(a_Copy, none);
			}
		}

		/// <summary>Fills the scripts of the list; placeholders' own scripts, appended to it, are filled too, to a few levels.</summary>
		public static void Fill(List<Component> a_Components)
		{
			Dictionary<Component, int> depth = new Dictionary<Component, int>(Cloner.ReferenceComparer.s_Instance);
			for (int i = 0; i < a_Components.Count; i++)
			{
				MonoBehaviour mb = a_Components[i] as MonoBehaviour;
				if (mb == null || mb.m_Destroyed)
				{
					continue;
				}
				int level;
				depth.TryGetValue(mb, out level);
				int before = a_Components.Count;
				FillObject(mb, mb.gameObject, level, 0);
				for (int j = before; j < a_Components.Count; j++)
				{
					depth[a_Components[j]] = level + 1;
				}
			}
		}

		private static void FillObject(object a_Target, GameObject a_Owner, int a_Level, int a_Nesting)
		{
			if (a_Nesting > 5)
			{
				return;
			}
			foreach (FieldInfo f in Serialization.SerializedFields(a_Target.GetType()))
			{
				Type type = f.FieldType;
				object value = f.GetValue(a_Target);
				HashSet<string> none;
				if (value == null && s_None.TryGetValue(a_Target, out none) && none.Contains(f.Name))
				{
					continue;
				}
				if (value == null)
				{
					if (type == typeof(string))
					{
						f.SetValue(a_Target, string.Empty);
					}
					else if (type.IsArray)
					{
						f.SetValue(a_Target, Array.CreateInstance(type.GetElementType(), 0));
					}
					else if (Serialization.IsList(type))
					{
						f.SetValue(a_Target, Activator.CreateInstance(type));
					}
					else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
					{
						if (a_Level < c_MaxDepth && !type.IsAbstract)
						{
							f.SetValue(a_Target, Blank(f.Name, type, a_Owner));
						}
					}
					else if (Serialization.IsSerializableClass(type) && !type.IsValueType)
					{
						object instance = Serialization.Create(type);
						f.SetValue(a_Target, instance);
						FillObject(instance, a_Owner, a_Level, a_Nesting + 1);
					}
				}
				else if (Serialization.IsSerializableClass(type) && !type.IsValueType)
				{
					FillObject(value, a_Owner, a_Level, a_Nesting + 1);
				}
				else if (value is IList && !(value is Object))
				{
					foreach (object item in (IList)value)
					{
						if (item != null && !(item is Object) && Serialization.IsSerializableClass(item.GetType()) && !item.GetType().IsValueType)
						{
							FillObject(item, a_Owner, a_Level, a_Nesting + 1);
						}
					}
				}
			}
		}

		private static Object Blank(string a_Name, Type a_Type, GameObject a_Owner)
		{
			GameObject go = new GameObject(a_Name);
			go.transform.SetParent(a_Owner.transform, false);
			if (a_Type == typeof(GameObject))
			{
				return go;
			}
			return go.AddComponent(a_Type);
		}
	}
}
