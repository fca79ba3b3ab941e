// Stand-in of the Unity engine (see README): GameObject, a named node of the hierarchy holding components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>An object of the scene: a Transform plus components, active state, layer and tag.</summary>
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		private Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_DontDestroyOnLoad;

		/// <summary>True for prefab templates loaded by Resources: their scripts do not run.</summary>
		internal bool m_IsTemplate;

		private int m_Layer;
		private string m_Tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			m_IsTemplate = Scene.s_TemplateDepth > 0;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			Scene.Register(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public int layer
		{
			get { return m_Layer; }
			// Any int is stored as the layer. Unity accepts only layers 0 to 31 and logs an error
			// for others.
			set { m_Layer = value; }
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is taken as a tag here. Unity throws for a tag that is not defined in the
			// project's tag list.
			set { m_Tag = value; }
		}

		public bool isStatic { get; set; }

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf)
				{
					return false;
				}
				Transform parent = m_Transform.m_Parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		/// <summary>Activates or deactivates the object; components that become active get Awake/OnEnable, those that stop OnDisable.</summary>
		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			m_ActiveSelf = value;
			bool isActive = activeInHierarchy;
			if (wasActive != isActive)
			{
				Lifecycle.HierarchyActiveChanged(this, isActive);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>Adds a component (and the ones its RequireComponent attributes name); it gets Awake/OnEnable at once if the object is active.</summary>
		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform))
			{
				return m_Transform;
			}
			if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent: " + componentType + " is not a component that can be added");
				return null;
			}
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type needed in new Type[] { require.m_Type0, require.m_Type1, require.m_Type2 })
				{
					if (needed != null && !needed.IsAbstract && GetComponent(needed) == null)
					{
						AddComponent(needed);
					}
				}
			}
			// No DisallowMultipleComponent check is made, so a second component of such a type is
			// added. Unity refuses it, logs an error and returns null.
			Component component = AddComponentInternal(componentType);
			Lifecycle.ComponentAdded(component);
			return component;
		}

		/// <summary>Creates and attaches a component without running anything.</summary>
		internal Component AddComponentInternal(Type a_Type)
		{
			Component component = (Component)Activator.CreateInstance(a_Type, true);
			component.m_GameObject = this;
			m_Components.Add(component);
			Scene.RegisterComponent(component);
			return component;
		}

		public T GetComponent<T>()
		{
			Component c = GetComponent(typeof(T));
			return c is T ? (T)(object)c : default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
			{
				if (c.GetType().Name == type && !c.m_Destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in m_Components)
			{
				if (c is T && !c.m_Destroyed)
				{
					list.Add((T)(object)c);
				}
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			Component c = GetComponentInChildren(typeof(T), includeInactive);
			return c is T ? (T)(object)c : default(T);
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list, true);
			return list.Count > 0 ? list[0] : null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, list, false);
			T[] result = new T[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				result[i] = (T)(object)list[i];
			}
			return result;
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list, false);
			return list.ToArray();
		}

		private void CollectInChildren(Type a_Type, bool a_IncludeInactive, List<Component> a_List, bool a_FirstOnly)
		{
			if (!a_IncludeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (Component c in m_Components)
			{
				if (a_Type.IsInstanceOfType(c) && !c.m_Destroyed)
				{
					a_List.Add(c);
					if (a_FirstOnly)
					{
						return;
					}
				}
			}
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				child.gameObject.CollectInChildren(a_Type, a_IncludeInactive, a_List, a_FirstOnly);
				if (a_FirstOnly && a_List.Count > 0)
				{
					return;
				}
			}
		}

		public T GetComponentInParent<T>()
		{
			Component c = GetComponentInParent(typeof(T));
			return c is T ? (T)(object)c : default(T);
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.gameObject.activeInHierarchy)
				{
					continue;
				}
				Component c = t.gameObject.GetComponent(type);
				if (c != null)
				{
					return c;
				}
			}
			return null;
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		/// <summary>Calls the method of that name (public or not, with no or one parameter) on every script of this object,
		/// enabled or not; an inactive object receives nothing, as in Unity.</summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = activeInHierarchy && Messages.Send(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		/// <summary>SendMessage on this object and every active child below it.</summary>
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = Broadcast(methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		private bool Broadcast(string a_MethodName, object a_Parameter)
		{
			if (!activeInHierarchy)
			{
				return false;
			}
			bool received = Messages.Send(this, a_MethodName, a_Parameter);
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				received |= child.gameObject.Broadcast(a_MethodName, a_Parameter);
			}
			return received;
		}

		/// <summary>Finds an active object by name, or by path ("Parent/Child", "/Root/Child").</summary>
		public static GameObject Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			bool rooted = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in Scene.AllObjects())
			{
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1])
				{
					continue;
				}
				Transform t = go.transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0; i--)
				{
					t = t.m_Parent;
					if (t == null || t.gameObject.name != parts[i])
					{
						match = false;
						break;
					}
				}
				if (match && (!rooted || t.m_Parent == null))
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// Any tag yields an array here, empty when nothing matches. Unity throws for a tag
			// that is not defined in the project's tag list.
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in Scene.AllObjects())
			{
				if (go.activeInHierarchy && go.m_Tag == tag)
				{
					list.Add(go);
				}
			}
			return list.ToArray();
		}
	}
}
