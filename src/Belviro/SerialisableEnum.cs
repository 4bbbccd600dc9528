using System;
using UnityEngine;

namespace Belviro
{
    /// <summary>
    /// A value of any enum, kept in a form the engine can serialise: the enum's type and the
    /// value's name. Keeping the name means renumbering the enum does not change the stored value.
    /// </summary>
    [Serializable]
    public class SerialisableEnum
    {
        [SerializeField]
        private SerialisableType m_enumType = new SerialisableType();

        [SerializeField]
        private string m_valueName = string.Empty;

        /// <summary>
        /// The value, or null when none is set or the enum no longer has the stored type or name.
        /// </summary>
        public Enum Value
        {
            get
            {
                Type enumType = m_enumType.Value;
                if (enumType == null || !enumType.IsEnum || !Enum.IsDefined(enumType, m_valueName))
                {
                    return null;
                }
                return (Enum)Enum.Parse(enumType, m_valueName);
            }
            set
            {
                if (value == null)
                {
                    m_enumType.Value = null;
                    m_valueName = string.Empty;
                }
                else
                {
                    m_enumType.Value = value.GetType();
                    m_valueName = value.ToString();
                }
            }
        }
    }
}
