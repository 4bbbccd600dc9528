using System;

namespace Belviro.Data
{
    /// <summary>
    /// Keys to identify which data to save
    /// </summary>
    public enum PersistedDataStoreKeys
    {
        /// <summary>
        /// Values are implicit (0 to 2), so reordering changes each key's integer value.
        /// </summary>
        Version,
        LastModified,
        Data
    }
}
