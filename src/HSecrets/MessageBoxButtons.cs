namespace HSecrets
{
    /// <summary>
    /// The buttons to show on a message box
    /// </summary>
    public enum MessageBoxButtons
    {
        /// <summary>
        /// Ok is the only member, so it is also the default.
        /// </summary>
        Ok,
    }
}
