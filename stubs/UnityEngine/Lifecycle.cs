// Stand-in of the Unity engine (see README): the script lifecycle (Awake, OnEnable, Start, OnDisable, OnDestroy)
// as Unity drives it; internal to the stand-in.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Calls scripts' lifecycle messages when components are added, (de)activated, enabled or destroyed.</summary>
	internal static class Lifecycle
	{
		private static int s_DeferDepth;
		private static readonly List<Component> s_Deferred = new List<Component>();
		private static readonly HashSet<Component> s_DeferredSet = new HashSet<Component>();

		/// <summary>Holds back Awake/OnEnable of added components until EndDefer (scene building, Instantiate).</summary>
		public static void BeginDefer()
		{
			s_DeferDepth++;
		}

		/// <summary>Ends a deferral; the outermost one gives placeholders to null references and then runs Awake/OnEnable in order.</summary>
		public static void EndDefer()
		{
			if (s_DeferDepth > 1)
			{
				s_DeferDepth--;
				return;
			}
			try
			{
				Placeholders.Fill(s_Deferred);
			}
			finally
			{
				s_DeferDepth = 0;
			}
			List<Component> list = new List<Component>(s_Deferred);
			s_Deferred.Clear();
			s_DeferredSet.Clear();
			foreach (Component c in list)
			{
				if (!c.m_Destroyed && c.gameObject.activeInHierarchy)
				{
					Activate(c);
				}
			}
		}

		public static void Reset()
		{
			s_DeferDepth = 0;
			s_Deferred.Clear();
			s_DeferredSet.Clear();
		}

		public static void ComponentAdded(Component a_Component)
		{
			if (a_Component.gameObject.m_IsTemplate)
			{
				return;
			}
			if (s_DeferDepth > 0)
			{
				s_Deferred.Add(a_Component);
				s_DeferredSet.Add(a_Component);
			}
			else if (a_Component.gameObject.activeInHierarchy)
			{
				Activate(a_Component);
			}
		}

		/// <summary>Awake (once) and OnEnable (if enabled) of a component whose object is active; an Animation plays
		/// its default clip if it plays automatically.</summary>
		public static void Activate(Component a_Component)
		{
			Animation animation = a_Component as Animation;
			if (animation != null && animation.enabled && animation.playAutomatically)
			{
				animation.Play();
			}
			MonoBehaviour mb = a_Component as MonoBehaviour;
			if (mb == null)
			{
				return;
			}
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Call(mb, "Awake");
			}
			if (mb.enabled && !mb.m_EnableCalled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
			{
				mb.m_EnableCalled = true;
				Call(mb, "OnEnable");
			}
		}

		public static void Deactivate(Component a_Component)
		{
			MonoBehaviour mb = a_Component as MonoBehaviour;
			if (mb != null && mb.m_EnableCalled)
			{
				mb.m_EnableCalled = false;
				Call(mb, "OnDisable");
			}
		}

		/// <summary>The object's activeInHierarchy became a_Active: (de)activate its components and those below it.</summary>
		public static void HierarchyActiveChanged(GameObject a_GameObject, bool a_Active)
		{
			if (a_GameObject.m_IsTemplate)
			{
				return;
			}
			List<GameObject> objects = new List<GameObject>();
			Collect(a_GameObject, objects);
			foreach (GameObject go in objects)
			{
				foreach (Component c in go.m_Components.ToArray())
				{
					if (c.m_Destroyed || s_DeferredSet.Contains(c))
					{
						continue;
					}
					if (a_Active)
					{
						if (go.activeInHierarchy)
						{
							Activate(c);
						}
					}
					else
					{
						Deactivate(c);
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null)
						{
							Coroutines.StopAll(mb);
						}
					}
				}
			}
		}

		/// <summary>The root always counts (SetActive(false) has already cleared its flag); inactive children keep their subtrees out.</summary>
		private static void Collect(GameObject a_GameObject, List<GameObject> a_Objects)
		{
			if (a_Objects.Count > 0 && !a_GameObject.m_ActiveSelf)
			{
				return;
			}
			a_Objects.Add(a_GameObject);
			foreach (Transform child in a_GameObject.transform.m_Children.ToArray())
			{
				Collect(child.gameObject, a_Objects);
			}
		}

		public static void EnabledChanged(Behaviour a_Behaviour)
		{
			if (a_Behaviour is Animation && a_Behaviour.enabled && a_Behaviour.gameObject.activeInHierarchy && !a_Behaviour.gameObject.m_IsTemplate)
			{
				Activate(a_Behaviour);
			}
			MonoBehaviour mb = a_Behaviour as MonoBehaviour;
			if (mb == null || !mb.m_Awoken || mb.m_Destroyed || !mb.gameObject.activeInHierarchy)
			{
				return;
			}
			if (mb.enabled)
			{
				Activate(mb);
			}
			else
			{
				Deactivate(mb);
			}
		}

		/// <summary>OnDisable and OnDestroy of a component that goes away.</summary>
		public static void Destroyed(Component a_Component)
		{
			MonoBehaviour mb = a_Component as MonoBehaviour;
			if (mb == null)
			{
				return;
			}
			Deactivate(mb);
			if (mb.m_Awoken)
			{
				Call(mb, "OnDestroy");
			}
			Coroutines.StopAll(mb);
			Invokes.Cancel(mb, null);
		}

		/// <summary>Calls a message with no parameter if the script has it; an IEnumerator result runs as a coroutine; exceptions are logged, as Unity does.</summary>
		public static void Call(MonoBehaviour a_Behaviour, string a_Message)
		{
			object result = Messages.Invoke(a_Behaviour, a_Message, null);
			IEnumerator routine = result as IEnumerator;
			if (routine != null && !a_Behaviour.m_Destroyed)
			{
				Coroutines.Start(a_Behaviour, routine, null);
			}
		}

		/// <summary>Start for scripts that are enabled and have not started, then Update, for one frame.</summary>
		public static void RunStarts()
		{
			foreach (MonoBehaviour mb in Scene.AllBehaviours())
			{
				if (!mb.m_Destroyed && mb.m_EnableCalled && !mb.m_Started)
				{
					mb.m_Started = true;
					Call(mb, "Start");
				}
			}
		}

		public static void RunUpdates(string a_Message)
		{
			foreach (MonoBehaviour mb in Scene.AllBehaviours())
			{
				if (!mb.m_Destroyed && mb.m_EnableCalled && mb.m_Started && Messages.Has(mb.GetType(), a_Message))
				{
					Call(mb, a_Message);
				}
			}
		}

		/// <summary>Sends a message with one argument (OnApplicationPause) or none (OnApplicationQuit) to every script.</summary>
		public static void Broadcast(string a_Message, object a_Value)
		{
			foreach (MonoBehaviour mb in Scene.AllBehaviours())
			{
				if (!mb.m_Destroyed && Messages.Has(mb.GetType(), a_Message))
				{
					Messages.Invoke(mb, a_Message, a_Value);
				}
			}
		}
	}
}
