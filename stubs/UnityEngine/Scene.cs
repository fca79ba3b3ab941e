// Stand-in of the Unity engine (see README): the live scene (objects, scripts, pending destroys, level loads);
// internal to the stand-in.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Registry of the scene's objects and scripts, the end-of-frame destroy queue and level loading.</summary>
	internal static class Scene
	{
		private static readonly List<GameObject> s_Objects = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		private static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
		private static readonly List<string> s_SceneNames = new List<string>();
		private static readonly List<PendingLoad> s_PendingLoads = new List<PendingLoad>();

		/// <summary>While above zero, new GameObjects are prefab templates (their scripts never run).</summary>
		internal static int s_TemplateDepth;
		internal static int s_LoadedLevel = -1;
		internal static string s_LoadedLevelName = string.Empty;
		internal static float s_LevelLoadTime;

		private sealed class PendingLoad
		{
			public string m_Name;
			public bool m_Additive;
			public AsyncOperation m_Operation;
		}

		public static void Register(GameObject a_GameObject)
		{
			if (!a_GameObject.m_IsTemplate)
			{
				s_Objects.Add(a_GameObject);
			}
		}

		public static void RegisterComponent(Component a_Component)
		{
			MonoBehaviour mb = a_Component as MonoBehaviour;
			if (mb != null && !a_Component.gameObject.m_IsTemplate)
			{
				s_Behaviours.Add(mb);
			}
		}

		public static GameObject[] AllObjects()
		{
			return s_Objects.ToArray();
		}

		public static MonoBehaviour[] AllBehaviours()
		{
			return s_Behaviours.ToArray();
		}

		public static void QueueDestroy(Object a_Object, float a_Time)
		{
			s_DestroyQueue.Add(new KeyValuePair<Object, float>(a_Object, a_Time));
		}

		public static void ProcessDestroyQueue()
		{
			foreach (KeyValuePair<Object, float> entry in s_DestroyQueue.ToArray())
			{
				if (entry.Value <= Time.time)
				{
					s_DestroyQueue.Remove(entry);
					DestroyNow(entry.Key);
				}
			}
		}

		/// <summary>Destroys at once: a GameObject with its children (OnDisable, OnDestroy), a component, or an asset.</summary>
		public static void DestroyNow(Object a_Object)
		{
			if (ReferenceEquals(a_Object, null) || a_Object.m_Destroyed)
			{
				return;
			}
			GameObject go = a_Object as GameObject;
			Component component = a_Object as Component;
			if (go != null)
			{
				DestroyGameObject(go);
			}
			else if (component != null)
			{
				if (component is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				}
				Lifecycle.Destroyed(component);
				component.m_Destroyed = true;
				if (component.gameObject != null)
				{
					component.gameObject.m_Components.Remove(component);
				}
				s_Behaviours.Remove(component as MonoBehaviour);
			}
			else
			{
				a_Object.m_Destroyed = true;
			}
		}

		private static void DestroyGameObject(GameObject a_GameObject)
		{
			Transform t = a_GameObject.transform;
			foreach (Transform child in t.m_Children.ToArray())
			{
				DestroyGameObject(child.gameObject);
			}
			foreach (Component c in a_GameObject.m_Components.ToArray())
			{
				if (!a_GameObject.m_IsTemplate)
				{
					Lifecycle.Destroyed(c);
				}
				c.m_Destroyed = true;
				s_Behaviours.Remove(c as MonoBehaviour);
			}
			if (t.m_Parent != null)
			{
				t.m_Parent.m_Children.Remove(t);
				t.m_Parent = null;
			}
			a_GameObject.m_Destroyed = true;
			s_Objects.Remove(a_GameObject);
		}

		public static void RegisterScene(string a_Name, Action a_Builder)
		{
			s_Builders[a_Name] = a_Builder;
			SceneIndex(a_Name);
		}

		private static int SceneIndex(string a_Name)
		{
			int index = s_SceneNames.IndexOf(a_Name);
			if (index < 0)
			{
				s_SceneNames.Add(a_Name);
				index = s_SceneNames.Count - 1;
			}
			return index;
		}

		public static string SceneName(int a_Index)
		{
			return a_Index >= 0 && a_Index < s_SceneNames.Count ? s_SceneNames[a_Index] : "Level" + a_Index;
		}

		/// <summary>Queues a level load for the end of the frame (at once when no frame is running).</summary>
		public static AsyncOperation RequestLoad(string a_Name, bool a_Additive)
		{
			PendingLoad load = new PendingLoad { m_Name = a_Name, m_Additive = a_Additive, m_Operation = AsyncOperation.Create() };
			s_PendingLoads.Add(load);
			if (!Engine.s_InFrame)
			{
				ProcessLoads();
			}
			return load.m_Operation;
		}

		public static void ProcessLoads()
		{
			while (s_PendingLoads.Count > 0)
			{
				PendingLoad load = s_PendingLoads[0];
				s_PendingLoads.RemoveAt(0);
				Load(load.m_Name, load.m_Additive);
				load.m_Operation.SetDone();
			}
		}

		private static void Load(string a_Name, bool a_Additive)
		{
			if (!a_Additive)
			{
				foreach (GameObject go in s_Objects.ToArray())
				{
					if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_DontDestroyOnLoad)
					{
						DestroyNow(go);
					}
				}
				s_LoadedLevel = SceneIndex(a_Name);
				s_LoadedLevelName = a_Name;
				s_LevelLoadTime = Time.time;
			}
			Action builder;
			// A name with no registered builder still counts as a load here. For a non-additive
			// load the old root objects are already destroyed and the level index and name are
			// already set, so the level is simply left empty. Unity instead logs an error for a
			// level that is not in the build settings and does not load it.
			if (!s_Builders.TryGetValue(a_Name, out builder))
			{
				Debug.Log("Loaded level '" + a_Name + "': no builder is registered for it, so it is empty");
				return;
			}
			Debug.Log("Loading level '" + a_Name + "'");
			Lifecycle.BeginDefer();
			try
			{
				builder();
			}
			finally
			{
				Lifecycle.EndDefer();
			}
			if (!a_Additive)
			{
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (!mb.m_Destroyed && Messages.Has(mb.GetType(), "OnLevelWasLoaded"))
					{
						Messages.Invoke(mb, "OnLevelWasLoaded", s_LoadedLevel);
					}
				}
			}
		}

		/// <summary>Destroys everything and forgets scenes and pending work (Engine.Reset).</summary>
		public static void Reset()
		{
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (!go.m_Destroyed && go.transform.m_Parent == null)
				{
					DestroyNow(go);
				}
			}
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_DestroyQueue.Clear();
			s_Builders.Clear();
			s_SceneNames.Clear();
			s_PendingLoads.Clear();
			s_LoadedLevel = -1;
			s_LoadedLevelName = string.Empty;
			s_LevelLoadTime = 0f;
			s_TemplateDepth = 0;
		}
	}
}
