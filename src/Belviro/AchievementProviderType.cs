using System;

namespace Belviro
{
    /// <summary>
    /// Archievement service providers
    /// </summary>
    [Flags]
    public enum AchievementProviderType
    {
        /// <summary>
        /// These are flag values in powers of two, so GameCenter | GooglePlay is 6 and None is 0.
        /// </summary>
        None = 0, 
        AmazonGameCircle = 1,
        GameCenter = 2,
        GooglePlay = 4
    }
}
