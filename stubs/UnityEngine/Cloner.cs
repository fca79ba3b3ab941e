// Stand-in of the Unity engine (see README): Instantiate, copying a hierarchy with its serialized fields and
// pointing references inside it at the copies; internal to the stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Copies objects as Unity's Instantiate does.</summary>
	internal static class Cloner
	{
		private const int c_MaxDepth = 10;

		public static Object Instantiate(Object a_Original, Vector3? a_Position, Quaternion a_Rotation, bool a_Placed)
		{
			if (ReferenceEquals(a_Original, null) || a_Original.m_Destroyed)
			{
				throw new ArgumentException("The thing you want to instantiate is null.");
			}
			GameObject go = a_Original as GameObject;
			Component component = a_Original as Component;
			if (go == null && component == null)
			{
				Object asset = a_Original.CloneAsset();
				asset.name = a_Original.name + "(Clone)";
				return asset;
			}
			GameObject source = go ?? component.gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.s_Instance);
			List<Component> sources = new List<Component>();
			GameObject root;
			Lifecycle.BeginDefer();
			try
			{
				root = CopyHierarchy(source, null, map, sources);
				root.name = source.name + "(Clone)";
				root.transform.localPosition = a_Placed ? a_Position.Value : source.transform.position;
				root.transform.localRotation = a_Placed ? a_Rotation : source.transform.rotation;
				foreach (Component c in sources)
				{
					Component copy = (Component)map[c];
					FieldInfo[] fields = c is MonoBehaviour ? Serialization.SerializedFields(c.GetType()) : Serialization.AllFields(c.GetType());
					foreach (FieldInfo f in fields)
					{
						f.SetValue(copy, CopyValue(f.GetValue(c), map, 0));
					}
					Placeholders.CopyNone(c, copy);
					Behaviour behaviour = c as Behaviour;
					if (behaviour != null)
					{
						((Behaviour)copy).enabled = behaviour.enabled;
					}
				}
			}
			finally
			{
				Lifecycle.EndDefer();
			}
			return go != null ? (Object)root : map[component];
		}

		private static GameObject CopyHierarchy(GameObject a_Source, Transform a_Parent, Dictionary<Object, Object> a_Map, List<Component> a_Sources)
		{
			GameObject copy = new GameObject(a_Source.name);
			copy.m_ActiveSelf = a_Source.m_ActiveSelf;
			copy.layer = a_Source.layer;
			copy.tag = a_Source.tag;
			copy.isStatic = a_Source.isStatic;
			Transform t = copy.transform;
			if (a_Parent != null)
			{
				t.SetParent(a_Parent, false);
			}
			t.localPosition = a_Source.transform.localPosition;
			t.localRotation = a_Source.transform.localRotation;
			t.localScale = a_Source.transform.localScale;
			a_Map[a_Source] = copy;
			a_Map[a_Source.transform] = t;
			foreach (Component c in a_Source.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
				{
					continue;
				}
				Component added = copy.AddComponentInternal(c.GetType());
				a_Map[c] = added;
				a_Sources.Add(c);
				Lifecycle.ComponentAdded(added);
			}
			foreach (Transform child in a_Source.transform.m_Children)
			{
				CopyHierarchy(child.gameObject, t, a_Map, a_Sources);
			}
			return copy;
		}

		/// <summary>A copy of a field's value: objects of the copied hierarchy map to their copies, other objects are kept,
		/// arrays, lists and [Serializable] classes are copied deeply.</summary>
		private static object CopyValue(object a_Value, Dictionary<Object, Object> a_Map, int a_Depth)
		{
			if (a_Value == null)
			{
				return null;
			}
			Object obj = a_Value as Object;
			if (obj != null || a_Value is Object)
			{
				Object mapped;
				return a_Map.TryGetValue((Object)a_Value, out mapped) ? mapped : a_Value;
			}
			Type type = a_Value.GetType();
			if (type.IsPrimitive || type.IsEnum || a_Value is string || a_Depth > c_MaxDepth)
			{
				return a_Value;
			}
			if (type.IsArray)
			{
				Array source = (Array)a_Value;
				if (source.Rank != 1)
				{
					return source.Clone();
				}
				Array array = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					array.SetValue(CopyValue(source.GetValue(i), a_Map, a_Depth + 1), i);
				}
				return array;
			}
			if (Serialization.IsList(type))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)a_Value)
				{
					list.Add(CopyValue(item, a_Map, a_Depth + 1));
				}
				return list;
			}
			if (type.IsValueType && type.Namespace == "UnityEngine")
			{
				return a_Value;
			}
			if (Serialization.IsSerializableClass(type))
			{
				object copy = type.IsValueType ? a_Value : Serialization.Create(type);
				foreach (FieldInfo f in Serialization.SerializedFields(type))
				{
					f.SetValue(copy, CopyValue(f.GetValue(a_Value), a_Map, a_Depth + 1));
				}
				Placeholders.CopyNone(a_Value, copy);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				// A Dictionary is copied into a new one holding the same keys and values, not a
				// deep copy. Unity does not serialize Dictionary fields, so its Instantiate
				// carries none of their contents over.
				return Activator.CreateInstance(type, a_Value);
			}
			return a_Value;
		}

		/// <summary>Compares objects by reference (Object's == treats destroyed objects as null).</summary>
		internal sealed class ReferenceComparer : IEqualityComparer<Object>
		{
			public static readonly ReferenceComparer s_Instance = new ReferenceComparer();

			public bool Equals(Object a_X, Object a_Y)
			{
				return ReferenceEquals(a_X, a_Y);
			}

			public int GetHashCode(Object a_Object)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(a_Object);
			}
		}
	}
}
