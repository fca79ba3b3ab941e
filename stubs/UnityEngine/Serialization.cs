// Stand-in of the Unity engine (see README): which fields Unity serializes (and so Instantiate copies and the
// placeholders fill); internal to the stand-in.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Unity's serialization rules: public or [SerializeField] fields, not static, readonly or [NonSerialized],
	/// of a type Unity can serialize.</summary>
	internal static class Serialization
	{
		private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		private static readonly HashSet<Type> s_EngineTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject) };

		/// <summary>The serialized fields of a script or [Serializable] class, base classes included.</summary>
		public static FieldInfo[] SerializedFields(Type a_Type)
		{
			FieldInfo[] fields;
			if (s_Fields.TryGetValue(a_Type, out fields))
			{
				return fields;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = a_Type; t != null && t != typeof(object) && !s_EngineTypes.Contains(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (IsSerialized(f))
					{
						list.Add(f);
					}
				}
			}
			fields = list.ToArray();
			s_Fields[a_Type] = fields;
			return fields;
		}

		/// <summary>Every instance field of an engine component (not a script) below Component: the data it holds.</summary>
		public static FieldInfo[] AllFields(Type a_Type)
		{
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = a_Type; t != null && t != typeof(object) && !s_EngineTypes.Contains(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!f.IsInitOnly)
					{
						list.Add(f);
					}
				}
			}
			return list.ToArray();
		}

		public static bool IsSerialized(FieldInfo a_Field)
		{
			if (a_Field.IsStatic || a_Field.IsInitOnly || a_Field.IsLiteral || a_Field.IsDefined(typeof(NonSerializedAttribute), false))
			{
				return false;
			}
			if (!a_Field.IsPublic && a_Field.GetCustomAttributes(typeof(SerializeField), true).Length == 0)
			{
				return false;
			}
			return IsSerializableType(a_Field.FieldType, true);
		}

		public static bool IsSerializableType(Type a_Type, bool a_AllowCollection)
		{
			if (a_Type.IsPrimitive || a_Type.IsEnum || a_Type == typeof(string))
			{
				return true;
			}
			if (typeof(Object).IsAssignableFrom(a_Type))
			{
				return true;
			}
			if (a_Type.IsArray)
			{
				return a_AllowCollection && a_Type.GetArrayRank() == 1 && IsSerializableType(a_Type.GetElementType(), false);
			}
			if (IsList(a_Type))
			{
				return a_AllowCollection && IsSerializableType(a_Type.GetGenericArguments()[0], false);
			}
			if (a_Type.IsValueType && a_Type.Namespace == "UnityEngine")
			{
				return true;
			}
			return IsSerializableClass(a_Type);
		}

		/// <summary>A [Serializable] class or struct of the game's (not a System type, delegate or abstract class).</summary>
		public static bool IsSerializableClass(Type a_Type)
		{
			if (!a_Type.IsDefined(typeof(SerializableAttribute), false) || a_Type.IsAbstract || a_Type.IsInterface || a_Type.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(a_Type))
			{
				return false;
			}
			string ns = a_Type.Namespace ?? string.Empty;
			return !ns.StartsWith("System") && !a_Type.IsPrimitive && !a_Type.IsEnum && a_Type != typeof(string);
		}

		public static bool IsList(Type a_Type)
		{
			return a_Type.IsGenericType && a_Type.GetGenericTypeDefinition() == typeof(List<>);
		}

		/// <summary>A new instance of a [Serializable] class (its constructor and field initialisers run).</summary>
		public static object Create(Type a_Type)
		{
			try
			{
				return Activator.CreateInstance(a_Type, true);
			}
			catch (MissingMethodException)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(a_Type);
			}
		}
	}
}
