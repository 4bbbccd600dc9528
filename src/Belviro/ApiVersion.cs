using System;

namespace Belviro
{
    /// <summary>
    /// The target api version when constructing request urls
    /// </summary>
    [Serializable]
    public enum ApiVersion
    {
        /// <summary>
        /// This is the only member, so it is also the default, and ToString() gives "v1".
        /// </summary>
        v1
    }
}
