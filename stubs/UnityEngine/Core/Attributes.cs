// Stand-in for the UnityEngine inspector and component attributes (markers; RequireComponent is honoured by AddComponent).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	public class PropertyAttribute : Attribute { }

	/// <summary>
	/// Header, Tooltip and Range drop their arguments in this stub, unlike Unity, whose attributes
	/// keep them in public readonly fields.
	/// </summary>
	public sealed class HeaderAttribute : PropertyAttribute
	{
		public HeaderAttribute(string header) { }
	}

	public sealed class TooltipAttribute : PropertyAttribute
	{
		public TooltipAttribute(string tooltip) { }
	}

	public sealed class RangeAttribute : PropertyAttribute
	{
		public RangeAttribute(float min, float max) { }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class SpaceAttribute : PropertyAttribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DisallowMultipleComponent : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SelectionBaseAttribute : Attribute { }
}
