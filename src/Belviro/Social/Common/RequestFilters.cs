namespace Belviro.Social.Common
{
    /// <summary>
    /// Request filter types
    /// </summary>
    public enum RequestFilters
    {
        /// <summary>
        /// All is 0, which is the value of an unset filter.
        /// </summary>
        All,
        App_Users,
        Non_App_Users,
        Specified
    }
}
