/*
 * Four app-request recipient filter choices, with All as the zero default.
 */
namespace Belviro.Social.Facebook
{
    public enum RequestFilters
    {
        All = 0,
        App_Users,
        Non_App_Users,
        Specified
    }
}
