// Stand-in for the Unity engine: the base of every engine object (name, life, find, clone).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId = 1;
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Object, object> s_all = new System.Runtime.CompilerServices.ConditionalWeakTable<Object, object>();
		int m_id = s_nextId++;

		public Object() { s_all.Add(this, null); }

		/// <summary>A member-wise copy is a new object: it gets its own id and is counted among the live ones.</summary>
		internal Object Copied()
		{
			m_id = s_nextId++;
			s_all.Add(this, null);
			return this;
		}

		/// <summary>Every live object of the type, assets and inactive ones included.</summary>
		internal static Object[] AllOfType(Type type)
		{
			return s_all.Select(p => p.Key).Where(o => type.IsInstanceOfType(o) && !o.m_destroyed).OrderBy(o => o.m_id).ToArray();
		}
		string m_name = string.Empty;
		internal bool m_destroyed;

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public int GetInstanceID() { return m_id; }

		/// <summary>
		/// The type part is the short type name here, as in "Cube (GameObject)", where Unity prints
		/// the full type name with its namespace.
		/// </summary>
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public override int GetHashCode() { return m_id; }

		/// <summary>
		/// Equals compares references only in this stub, so a destroyed object is not Equals to
		/// null although == says it is; in Unity, Equals gives the same answer as ==.
		/// </summary>
		public override bool Equals(object other) { return ReferenceEquals(this, other); }

		static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }

		public static implicit operator bool(Object o) { return IsAlive(o); }

		// As in Unity, a destroyed object equals null.
		public static bool operator ==(Object a, Object b)
		{
			bool aliveA = IsAlive(a), aliveB = IsAlive(b);
			if (!aliveA || !aliveB)
				return aliveA == aliveB && (!aliveA || ReferenceEquals(a, b));
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj))
				return;
			if (t <= 0f)
				EngineLoop.DestroyAtEndOfFrame(obj);
			else
				EngineLoop.DestroyLater(obj, t);
		}

		public static void DestroyImmediate(Object obj) { if (IsAlive(obj)) obj.DestroyNow(); }

		internal virtual void DestroyNow() { m_destroyed = true; }

		/// <summary>
		/// For an object below the top of its hierarchy, this stub marks that hierarchy's root as
		/// kept; Unity instead logs a warning and keeps nothing unless the object is a root.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject.m_keepOnLoad = true;
		}

		public static Object Instantiate(Object original) { return Clone(original, null); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object clone = Clone(original, null);
			Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return clone;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null); }

		static Object Clone(Object original, Transform parent)
		{
			if (!IsAlive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject go)
				return go.CloneTree(parent);
			if (original is Component c)
			{
				GameObject copy = c.gameObject.CloneTree(parent);
				int index = c.gameObject.m_components.IndexOf(c);
				return copy.m_components[index];
			}
			Object o = ((Object)original.MemberwiseClone()).Copied();
			o.m_name = original.m_name + "(Clone)";
			return o;
		}

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.m_components)
					if (type.IsInstanceOfType(c) && c)
						found.Add(c);
			}
			return found.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
	}
}
