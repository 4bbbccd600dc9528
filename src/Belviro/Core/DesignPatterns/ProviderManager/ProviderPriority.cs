namespace Belviro.Core.DesignPatterns.ProviderManager
{
    /// <summary>
    /// Priority of a provider
    /// </summary>
    public enum ProviderPriority
    {
        /// <summary>
        /// Values are implicit (0, 1, 2), so High compares greater than Low as an integer.
        /// </summary>
        Low,
        Medium,
        High
    }
}
