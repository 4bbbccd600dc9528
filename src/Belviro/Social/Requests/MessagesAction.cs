namespace Belviro.Social.Requests
{
    /// <summary>
    /// Social message actions
    /// </summary>
    public enum MessagesAction
    {
        /// <summary>
        /// Get is 0, so an unset action reads as Get.
        /// </summary>
        Get,
        Send,
        Delete
    }
}
