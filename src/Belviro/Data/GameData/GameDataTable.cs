using System;
using System.Collections.Generic;
using System.Globalization;

namespace Belviro.Data.GameData
{
    /// <summary>
    /// The game data as the game data service delivers it (and as the default copy ships with the
    /// game): a table of values by row name and column name, stored as text and read as the type
    /// the caller asks for. Numbers are written in the invariant culture.
    /// </summary>
    [Serializable]
    public class GameDataTable
    {
        /// <summary>
        /// Names this set of data, e.g. the file it came from.
        /// </summary>
        public string GameDataId;

        /// <summary>
        /// Row name, then column name, then the value as text.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Rows = new Dictionary<string, Dictionary<string, string>>();

        public bool HasValue(string row, string column)
        {
            Dictionary<string, string> columns;
            return Rows != null && Rows.TryGetValue(row, out columns) && columns != null && columns.ContainsKey(column);
        }

        /// <summary>
        /// A missing value, or one that does not convert to T, is logged as an error and read as
        /// default(T).
        /// </summary>
        public T GetValueAs<T>(string row, string column)
        {
            if (!HasValue(row, column))
            {
                Logging.LogError("GameDataTable: No value for " + row + " : " + column);
                return default(T);
            }

            string value = Rows[row][column];
            if (typeof(T) == typeof(string))
            {
                return (T)(object)value;
            }

            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                Logging.LogError("GameDataTable: Value '" + value + "' for " + row + " : " + column + " is not a " + typeof(T).Name + ": " + ex.Message);
                return default(T);
            }
        }
    }
}
