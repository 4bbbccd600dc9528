namespace Belviro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Static class for comparing game version numbers.
    /// </summary>
    public static class GameVersionComparer
    {
        /// <summary>
        /// Returns true only when the current major.minor is strictly greater than the expected
        /// one, and false on equality or bad input. For example, "2.10" against "2.9" gives true
        /// because 10 &gt; 9, while "1.2.5" against "1.2.0" gives false because only the first two
        /// numbers are compared.
        /// </summary>
        public static bool IsCurrentVersionNewer(string currentVersionString, string expectedVersionString)
        {
            // Parse the input strings
            int[] currentVersionNumbers = ParseVersion(currentVersionString);
            int[] expectedVersionNumbers = ParseVersion(expectedVersionString);

            // Parsing null or empty strings will return a null array
            if (currentVersionNumbers == null || expectedVersionNumbers == null)
            {
                Logging.LogError("GameVersionComparer: Cannot compare game versions: Failed to parse");
                // A null or empty string on either side counts as "not newer" rather than
                // throwing.
                return false;
            }

            // We won't allow empty arrays, since this doesn't seem correct
            if (currentVersionNumbers.Length == 0 || expectedVersionNumbers.Length == 0)
            {
                Logging.LogError("GameVersionComparer: Cannot compare game versions: Failed to parse at least one value");
                return false;
            }

            // Now we've parsed the version strings into integers, however many there were, compare each position in the arrays
            for (int index = 0;; ++index)
            {
                // Only care about the first 2 numbers (major and minor)
                if (index >= 2)
                {
                    break;
                }

                // Stop checking the version if either of the parsed arrays don't have any more numbers to compare
                if (index >= currentVersionNumbers.Length || index >= expectedVersionNumbers.Length)
                {
                    // Only the positions both versions have are compared. "1" against "1.5" stops
                    // after the major number and so returns false.
                    break;
                }

                // If the first number isn't greater than or equal to the second number, return false
                if (currentVersionNumbers[index] < expectedVersionNumbers[index])
                {
                    Logging.LogWarning(string.Format("GameVersionComparer: {0} (current) is not newer than {1} (expected)", currentVersionString, expectedVersionString));
                    return false;
                }

                // Don't check any further numbers if we've found that the first number is greater
                if (currentVersionNumbers[index] > expectedVersionNumbers[index])
                {
                    Logging.LogWarning(string.Format("GameVersionComparer: {0} (current) is newer than {1} (expected)", currentVersionString, expectedVersionString));
                    return true;
                }
            }

            Logging.LogWarning(string.Format("GameVersionComparer: {0} (current) is not newer than {1} (expected)", currentVersionString, expectedVersionString));
            return false;
        }

        private static int[] ParseVersion(string versionToParse)
        {
            // Cannot parse an empty string
            if (string.IsNullOrEmpty(versionToParse))
            {
                return null;
            }

            // Split into the different numbers
            string[] versionStrings = versionToParse.Split('.');
            if (versionStrings.Length == 0)
            {
                return null;
            }

            // Try to parse to integers
            List<int> parsedVersionNumbers = new List<int>();

            for (int index = 0; index < versionStrings.Length; ++index)
            {
                int tempInt = 0;
                // A segment that fails to parse leaves tempInt at 0 and is still kept, so "1.x"
                // parses as [1, 0].
                int.TryParse(versionStrings[index], out tempInt);

                // A negative segment is dropped rather than kept, which shifts the later numbers
                // left: "1.-1.3" parses as [1, 3].
                if (tempInt >= 0)
                {
                    parsedVersionNumbers.Add(tempInt);
                }
            }

            return parsedVersionNumbers.ToArray();
        }
    }

    // End of GameVersionComparer.cs
}
