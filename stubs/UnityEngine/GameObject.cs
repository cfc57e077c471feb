// Stand-in for the Unity engine: game objects and their components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_keepOnLoad;
		internal LinkedListNode<GameObject> m_node;
		Transform m_transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, null) { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.Attach(this);
			m_components.Add(m_transform);
			EngineLoop.Register(this);
			if (components != null)
				foreach (Type t in components)
					AddComponent(t);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any number is accepted, unlike Unity, which rejects layers outside 0 to 31 with an
		/// error.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag, unlike Unity, which throws when the tag is not defined
		/// in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return m_activeSelf; } }

		/// <summary>The object's Renderer, or null.</summary>
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public bool activeInHierarchy
		{
			get { return !m_destroyed && m_activeSelf && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
				return;
			bool wasActive = activeInHierarchy;
			m_activeSelf = value;
			if (wasActive != activeInHierarchy)
				EngineLoop.ActiveChanged(this, !wasActive);
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(require.Required) == null)
					AddComponent(require.Required);
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.Attach(this);
			m_components.Add(c);
			Placeholders.Fill(c);
			EngineLoop.ComponentAdded(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>Adds the component whose class has this name; null, and an error logged, if no loaded assembly has one.</summary>
		public Component AddComponent(string className)
		{
			Type type = ComponentType(className);
			if (type == null)
			{
				Debug.LogError("AddComponent asking for invalid class name '" + className + "'");
				return null;
			}
			return AddComponent(type);
		}

		static readonly Dictionary<string, Type> s_componentTypes = new Dictionary<string, Type>();

		static Type ComponentType(string className)
		{
			if (s_componentTypes.TryGetValue(className, out Type found))
				return found;
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (System.Reflection.ReflectionTypeLoadException e)
				{
					types = e.Types.Where(t => t != null).ToArray();
				}
				found = types.FirstOrDefault(t => (t.Name == className || t.FullName == className) && !t.IsAbstract && typeof(Component).IsAssignableFrom(t));
				if (found != null)
					break;
			}
			if (found != null)
				s_componentTypes[className] = found;
			return found;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (type.IsInstanceOfType(c) && !c.m_destroyed)
					return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(string type)
		{
			return m_components.FirstOrDefault(c => !c.m_destroyed && c.GetType().Name == type);
		}

		public Component[] GetComponents(Type type)
		{
			return m_components.Where(c => type.IsInstanceOfType(c) && !c.m_destroyed).ToArray();
		}

		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

		public Component GetComponentInChildren(Type type)
		{
			if (!activeInHierarchy)
				return null;
			Component c = GetComponent(type);
			if (c != null)
				return c;
			foreach (Transform child in m_transform.Children)
				if ((c = child.gameObject.GetComponentInChildren(type)) != null)
					return c;
			return null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var found = new List<Component>();
			CollectInChildren(type, includeInactive, found);
			return found.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		void CollectInChildren(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			found.AddRange(GetComponents(type));
			foreach (Transform child in m_transform.Children)
				child.gameObject.CollectInChildren(type, includeInactive, found);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (MonoBehaviour b in GetComponents(typeof(MonoBehaviour)).ToList())
				received |= EngineLoop.CallMessage(b, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>
		/// Finds an active game object by name, or by a path of names: from a root if the path starts
		/// with '/', else from any object of the first name.
		/// </summary>
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				bool rooted = name.StartsWith("/");
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject root in EngineLoop.AllGameObjects())
				{
					if ((rooted && root.transform.parent != null) || root.name != rootName || !root.activeInHierarchy)
						continue;
					Transform t = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy)
						return t.gameObject;
				}
				return null;
			}
			return EngineLoop.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined gives an empty array in this stub, unlike Unity, which
			// throws.
			return EngineLoop.AllGameObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}

		/// <summary>Clones this object and its children; references among them point at the copies.</summary>
		internal GameObject CloneTree(Transform parent)
		{
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(parent, map);
			foreach (Object o in map.Values)
				if (o is Component cc && !(cc is Transform))
					cc.RemapReferences(map);
			foreach (Object o in map.Values)
				if (o is Component cc && !(cc is Transform))
					EngineLoop.ComponentAdded(cc);
			copy.SetActive(m_activeSelf);
			return copy;
		}

		GameObject CopyTree(Transform parent, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(name + (parent == null ? "(Clone)" : string.Empty));
			map[this] = copy;
			map[m_transform] = copy.transform;
			copy.m_activeSelf = parent != null && m_activeSelf;
			copy.layer = layer;
			copy.tag = tag;
			copy.transform.CopyLocal(m_transform);
			if (parent != null)
				copy.transform.SetParent(parent, false);
			else if (m_transform.parent != null)
				copy.transform.CopyWorld(m_transform);
			foreach (Component c in m_components)
			{
				if (c is Transform || c.m_destroyed)
					continue;
				Component cc = c.ShallowCopy();
				cc.Attach(copy);
				copy.m_components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in m_transform.Children)
				child.gameObject.CopyTree(copy.transform, map);
			return copy;
		}

		internal override void DestroyNow() { DestroyNow(true); }

		// As in Unity, a destroyed tree keeps its hierarchy through the OnDestroy calls of its destruction, a parent's before its
		// children's, and an object's scripts count as destroyed once their OnDestroy calls ran; only the root leaves its parent
		void DestroyNow(bool root)
		{
			if (m_destroyed)
				return;
			bool wasActive = activeInHierarchy;
			foreach (Component c in m_components.ToList())
				EngineLoop.ComponentDestroyed(c, wasActive);
			foreach (Component c in m_components)
				c.m_destroyed = c is MonoBehaviour;
			foreach (Transform child in m_transform.Children.ToList())
				child.gameObject.DestroyNow(false);
			// ended before it leaves its parent: a child of an inactive one does not come alive on the way
			base.DestroyNow();
			if (root)
				m_transform.SetParent(null, false);
			foreach (Component c in m_components)
				c.m_destroyed = true;
			EngineLoop.Unregister(this);
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}
}
