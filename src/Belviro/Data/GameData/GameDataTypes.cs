using System;

namespace Belviro.Data.GameData
{
    /// <summary>
    /// Represents data to store
    /// </summary>
    public enum GameDataTypes
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Type_Unknown,

        /// <summary>
        /// Integer
        /// </summary>
        Type_int,

        /// <summary>
        /// Float
        /// </summary>
        Type_float,

        /// <summary>
        /// String
        /// </summary>
        Type_string,

        /// <summary>
        /// Boolean 
        /// </summary>
        Type_bool,

        /// <summary>
        /// Datetime as UTC
        /// </summary>
        Type_datetime_utc,

        /// <summary>
        /// A list of GameDataType
        /// </summary>
        Type_list
    }
}
