namespace Belviro.CoreBehaviour
{
    /// <summary>
    /// Enumerates the types of generic message box result
    /// </summary>
    public enum GenericMessageBoxResult
    {
        /// <summary>
        /// Ok is 0, so an unset result reads as Ok.
        /// </summary>
        Ok,
        Cancel,
        Yes,
        No
    }
}
