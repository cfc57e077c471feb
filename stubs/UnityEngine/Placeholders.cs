// Stand-in for the Unity engine: blank placeholders for the scene and prefab content a new component lacks.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// There are no scenes or prefabs, so a new component's empty references are filled the way missing
	/// art is a blank placeholder. Its serialized fields (public, or marked [SerializeField], not
	/// [NonSerialized]; its base classes' too) are filled before its Awake:
	/// - a null GameObject field gets a new child object named after the field;
	/// - a null field of a component type gets such a child with that component, a Transform field the
	///   child's transform; abstract types and the bare Component/Behaviour/MonoBehaviour stay null;
	/// - a field of one of the game's own MonoBehaviours (a type outside EngineLoop.StandInAssemblies)
	///   gets the scene's instance of that type if there is one (other than the component itself),
	///   else stays null: the game's own scripts are never made as placeholders;
	/// - a null array or List (of components, game objects or values) becomes empty, as Unity keeps them.
	/// A placeholder's own fields are filled in turn, but no deeper than that. A component added to an
	/// active object kept across scenes (DontDestroyOnLoad, as the game's managers are) is no scene
	/// content: its fields keep their defaults.
	/// </summary>
	internal static class Placeholders
	{
		const int MaxDepth = 2;

		// placeholder components being added (their Awake included): a component added meanwhile is that deep
		static int s_depth;

		internal static void Fill(Component component)
		{
			if (s_depth >= MaxDepth || component is Transform || (s_depth == 0 && component.gameObject.m_keepOnLoad && component.gameObject.activeInHierarchy))
				return;
			for (Type t = component.GetType(); t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.FieldType.ContainsGenericParameters)
						continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
						continue;
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || !ReferenceEquals(f.GetValue(component), null))
						continue;
					object value = ValueFor(f, component);
					if (value != null)
						f.SetValue(component, value);
				}
			}
		}

		static bool IsObjectType(Type type)
		{
			return type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
		}

		static object ValueFor(FieldInfo field, Component owner)
		{
			Type type = field.FieldType;
			if (type.IsArray && type.GetArrayRank() == 1)
				return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return Activator.CreateInstance(type);
			if (!IsObjectType(type))
				return null;
			if (type.IsAbstract || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour))
				return null;
			if (typeof(MonoBehaviour).IsAssignableFrom(type) && !EngineLoop.StandInAssemblies.Contains(type.Assembly.GetName().Name))
			{
				foreach (Object o in Object.FindObjectsOfType(type))
					if (o != owner)
						return o;
				return null;
			}
			var go = new GameObject(field.Name);
			go.transform.SetParent(owner.transform, false);
			if (type == typeof(GameObject))
				return go;
			if (type == typeof(Transform))
				return go.transform;
			s_depth++;
			try
			{
				return go.AddComponent(type);
			}
			finally
			{
				s_depth--;
			}
		}
	}
}
