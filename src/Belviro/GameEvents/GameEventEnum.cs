using System;

namespace Belviro.GameEvents
{
    /// <summary>
    /// Marks an enum whose values are game events. The inspector offers the marked enums wherever a
    /// field asks for SerialisableType.ValidTypes.StandardTypeSets.GameEventEnums; the router itself
    /// delivers any enum value, marked or not.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = false, Inherited = false)]
    public class GameEventEnumAttribute : Attribute
    {
    }
}
