// Stand-in for the engine's script attributes: markers, plus RequireComponent which AddComponent honours.
using System;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
/// <summary>
/// Header, Space, Tooltip, Range and TextArea drop their arguments in this stub, while Unity's
/// attributes keep them in public fields such as header, height, tooltip, min and max.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
[AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
[AttributeUsage(AttributeTargets.Class)] public class DefaultExecutionOrder : Attribute { public DefaultExecutionOrder(int order) { this.order = order; } public int order { get; } }

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    internal readonly Type[] types;
    public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
    public RequireComponent(Type requiredComponent, Type requiredComponent2) { types = new[] { requiredComponent, requiredComponent2 }; }
    public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { types = new[] { requiredComponent, requiredComponent2, requiredComponent3 }; }
}
