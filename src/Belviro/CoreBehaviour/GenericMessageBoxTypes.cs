namespace Belviro.CoreBehaviour
{
    /// <summary>
    /// Enumerates the types of generic message box being called for
    /// </summary>
    public enum GenericMessageBoxTypes
    {
        /// <summary>
        /// OkMessage is 0, which is the value of an unset message box type.
        /// </summary>
        OkMessage,
        OkCancelMessage,
        YesNoMessage
    }
}
