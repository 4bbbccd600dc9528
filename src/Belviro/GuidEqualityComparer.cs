using System;
using System.Collections.Generic;

namespace Belviro
{
    /// <summary>
    /// Used to compare a pair of GUID's.
    /// </summary>
    public class GuidEqualityComparer : IEqualityComparer<Guid>
    {
        /// <summary>
        /// Determines whether two GUID's are equal.  They are equal if they have the same value.
        /// </summary>
        /// <param name="x">The first GUID to compare.</param>
        /// <param name="y">The second GUID to compare.</param>
        /// <returns><c>true</c> if the two GUID's are equal; <c>false</c> otherwise.</returns>
        public bool Equals(Guid x, Guid y)
        {
            // CompareTo returns zero only when all 128 bits match. This is the same test the hash
            // relies on, because equal GUIDs give equal strings.
            return x.CompareTo(y) == 0;
        }

        /// <summary>
        /// Returns the hash code for <c>this</c> GUID.
        /// </summary>
        /// <param name="obj">The GUID to get the hash code for</param>
        /// <returns>The hash code for <c>this</c> GUID.</returns>
        public int GetHashCode(Guid obj)
        {
            //Note: We're using the hash of "ToString()" because we need a 32 bit integer.
            //      The Guid is 128 bit, so different GUID's may share the same hash code.
            return obj.ToString().GetHashCode();
        }
    }
}
