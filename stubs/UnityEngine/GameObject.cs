// Stand-in for the Unity engine: GameObject, its components, active state, messages and searches.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		readonly Transform ownTransform;
		bool active = true;
		internal bool keepOnLoad;
		internal bool isAsset;
		internal bool inScene;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true) { }

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach(Type t in components)
				AddComponent(t);
		}

		internal GameObject(string name, bool addToScene)
		{
			this.name = name;
			ownTransform = new Transform();
			Attach(ownTransform);
			if(addToScene)
				EngineHost.AddToScene(this);
		}

		public Transform transform { get { return ownTransform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is kept here, whereas Unity accepts only layers 0 to 31 and logs an error
		/// otherwise.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string can be assigned here, whereas Unity throws a UnityException when a tag that
		/// is not defined is set.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = ownTransform.parent;
				return active && !destroyed && (parent == null || parent.gameObject.activeInHierarchy);
			}
		}

		/// <summary>
		/// A tag that is not defined simply compares unequal here, whereas Unity logs an error for
		/// it.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }

		public void SetActive(bool value)
		{
			if(value == active)
				return;
			bool was = activeInHierarchy;
			active = value;
			EngineHost.ActivationChanged(this, was);
		}

		internal void SetActiveSilently(bool value) { active = value; }

		internal void Attach(Component c)
		{
			c.owner = this;
			components.Add(c);
		}

		// Components -------------------------------------------------------------------------------------------

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			foreach(RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach(Type required in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
				{
					if(required != null && GetComponent(required) == null)
						AddComponent(required);
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			SerializedFields.FillDefaults(c);
			Attach(c);
			EngineHost.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach(Component c in components)
			{
				if(!c.destroyed && type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach(Component c in components)
			{
				if(!c.destroyed && c.GetType().Name == type)
					return c;
			}
			return null;
		}

		public T[] GetComponents<T>() { return Collect<T>(false, false, false); }
		public Component[] GetComponents(Type type) { return Collect(type, false, false, false).ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = Collect<T>(true, false, includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public Component GetComponentInChildren(Type type)
		{
			List<Component> all = Collect(type, true, false, false);
			return all.Count > 0 ? all[0] : null;
		}

		public T[] GetComponentsInChildren<T>() { return Collect<T>(true, false, false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(true, false, includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return Collect(type, true, false, includeInactive).ToArray(); }

		public T GetComponentInParent<T>()
		{
			T[] all = Collect<T>(false, true, false);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return Collect<T>(false, true, includeInactive); }

		T[] Collect<T>(bool children, bool parents, bool includeInactive)
		{
			List<Component> found = Collect(typeof(T), children, parents, includeInactive);
			T[] result = new T[found.Count];
			for(int i = 0; i < found.Count; i++)
				result[i] = (T)(object)found[i];
			return result;
		}

		List<Component> Collect(Type type, bool children, bool parents, bool includeInactive)
		{
			var result = new List<Component>();
			if(parents)
			{
				for(Transform t = ownTransform; t != null; t = t.parent)
					t.gameObject.CollectOwn(type, result, includeInactive);
			}
			else if(children)
				CollectDeep(type, result, includeInactive);
			else
				CollectOwn(type, result, true);
			return result;
		}

		void CollectOwn(Type type, List<Component> result, bool includeInactive)
		{
			if(!includeInactive && !activeInHierarchy)
				return;
			foreach(Component c in components)
			{
				if(!c.destroyed && type.IsInstanceOfType(c))
					result.Add(c);
			}
		}

		void CollectDeep(Type type, List<Component> result, bool includeInactive)
		{
			CollectOwn(type, result, includeInactive);
			foreach(Transform child in ownTransform.children.ToArray())
				child.gameObject.CollectDeep(type, result, includeInactive);
		}

		// Messages ---------------------------------------------------------------------------------------------

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if(!Messages.SendToObject(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			if(!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		bool Broadcast(string methodName, object parameter)
		{
			if(!activeInHierarchy)
				return false;
			bool received = Messages.SendToObject(this, methodName, parameter);
			foreach(Transform child in ownTransform.children.ToArray())
				received |= child.gameObject.Broadcast(methodName, parameter);
			return received;
		}

		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			for(Transform t = ownTransform; t != null; t = t.parent)
				received |= Messages.SendToObject(t.gameObject, methodName, value);
			if(!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
		}

		// Static search ----------------------------------------------------------------------------------------

		/// <summary>Finds an active object by name, or by a path of names such as "Layers/Grid/Cell01"; a leading '/' anchors the path at a root.</summary>
		public static GameObject Find(string name)
		{
			bool rooted = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach(GameObject go in EngineHost.SceneObjects())
			{
				if(!go.activeInHierarchy || go.name != parts[parts.Length - 1])
					continue;
				Transform t = go.transform;
				int i = parts.Length - 2;
				for(; i >= 0; i--)
				{
					t = t.parent;
					if(t == null || t.name != parts[i])
						break;
				}
				if(i < 0 && (!rooted || t.parent == null))
					return go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws a
		/// UnityException.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach(GameObject go in EngineHost.SceneObjects())
			{
				if(go.activeInHierarchy && go.tag == tag)
					return go;
			}
			return null;
		}
	}
}
