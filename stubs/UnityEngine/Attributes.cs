// Stand-in for the Unity engine: the attributes the game's scripts are marked with; they change nothing
// but RequireComponent, whose component AddComponent adds first.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		readonly Type m_type;

		public RequireComponent(Type requiredComponent) { m_type = requiredComponent; }

		internal Type Required { get { return m_type; } }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class HeaderAttribute : Attribute
	{
		readonly string m_header;

		public HeaderAttribute(string header) { m_header = header; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		readonly float m_min, m_max;

		public RangeAttribute(float min, float max)
		{
			m_min = min;
			m_max = max;
		}
	}

	/// <summary>Kept the name of the member when the code was converted for another player; no effect here.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class NotRenamedAttribute : Attribute
	{
	}

	/// <summary>Left the member out when the code was converted for another player; no effect here.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class NotConvertedAttribute : Attribute
	{
	}
}
