// Stand-in of the Unity engine (see README): Resources, reading <app folder>/Resources: text files give TextAssets,
// .png files blank Texture2Ds, .prefab files (JSON) prefab templates.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>Loads resources by path (without extension, case-insensitive), as Unity's Resources folder.</summary>
	public sealed class Resources
	{
		private static readonly string[] s_TextExtensions = { ".xml", ".txt", ".bytes", ".csv", ".json" };
		private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		internal static string Root
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		/// <summary>The resource at the path, or null; asking for a component type gives that component of the prefab's root.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object obj = LoadPath(path);
			if (obj == null)
			{
				return null;
			}
			GameObject go = obj as GameObject;
			if (go != null && typeof(Component).IsAssignableFrom(systemTypeInstance))
			{
				return go.GetComponent(systemTypeInstance);
			}
			return systemTypeInstance.IsInstanceOfType(obj) ? obj : null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation operation = AsyncOperation.Create();
			operation.SetDone();
			return operation;
		}

		internal static void Reset()
		{
			s_Loaded.Clear();
		}

		private static Object LoadPath(string a_Path)
		{
			string key = a_Path.Replace('\\', '/').Trim('/');
			Object obj;
			if (s_Loaded.TryGetValue(key, out obj) && obj != null)
			{
				return obj;
			}
			string file = FindFile(key);
			if (file == null)
			{
				return null;
			}
			string name = Path.GetFileNameWithoutExtension(file);
			string extension = Path.GetExtension(file).ToLowerInvariant();
			if (extension == ".prefab")
			{
				obj = PrefabReader.Read(File.ReadAllText(file), key);
			}
			else if (extension == ".png")
			{
				obj = Texture2D.FromBytes(name, File.ReadAllBytes(file));
			}
			else
			{
				obj = new TextAsset(name, File.ReadAllBytes(file));
			}
			s_Loaded[key] = obj;
			return obj;
		}

		/// <summary>The file for a resource path: a prefab first, then a text file, then an image.</summary>
		private static string FindFile(string a_Key)
		{
			string directory = Root;
			string[] parts = a_Key.Split('/');
			for (int i = 0; i < parts.Length - 1; i++)
			{
				directory = FindEntry(Directory.Exists(directory) ? Directory.GetDirectories(directory) : new string[0], parts[i]);
				if (directory == null)
				{
					return null;
				}
			}
			if (!Directory.Exists(directory))
			{
				return null;
			}
			string[] files = Directory.GetFiles(directory);
			List<string> extensions = new List<string> { ".prefab" };
			extensions.AddRange(s_TextExtensions);
			extensions.Add(".png");
			foreach (string extension in extensions)
			{
				string found = FindEntry(files, parts[parts.Length - 1] + extension);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		private static string FindEntry(string[] a_Entries, string a_Name)
		{
			foreach (string entry in a_Entries)
			{
				if (string.Equals(Path.GetFileName(entry), a_Name, StringComparison.OrdinalIgnoreCase))
				{
					return entry;
				}
			}
			return null;
		}
	}
}
