using System;
using UnityEngine;

namespace Belviro
{
    /// <summary>
    /// A System.Type kept in a form the engine can serialise: its assembly-qualified name.
    /// </summary>
    [Serializable]
    public class SerialisableType
    {
        /// <summary>
        /// Placed on a serialised type (or enum) field to say which types the inspector may offer
        /// for it.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
        public class ValidTypes : Attribute
        {
            public enum StandardTypeSets
            {
                /// <summary>
                /// The enums marked with Belviro.GameEvents.GameEventEnum.
                /// </summary>
                GameEventEnums
            }

            public ValidTypes(StandardTypeSets typeSet)
            {
            }
        }

        [SerializeField]
        private string m_typeName = string.Empty;

        /// <summary>
        /// The type, or null when none is set or the named type no longer exists.
        /// </summary>
        public Type Value
        {
            get
            {
                if (string.IsNullOrEmpty(m_typeName))
                {
                    return null;
                }
                return Type.GetType(m_typeName, false);
            }
            set
            {
                m_typeName = value == null ? string.Empty : value.AssemblyQualifiedName;
            }
        }
    }
}
