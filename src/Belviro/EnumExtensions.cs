using System;

namespace Belviro
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The value of TEnum named by the text (a name, ignoring case, or a number). Throws for text
        /// that names no value.
        /// </summary>
        public static TEnum Parse<TEnum>(string value) where TEnum : struct
        {
            return (TEnum)Enum.Parse(typeof(TEnum), value, true);
        }
    }
}
