/*
 * Three request states numbered 0 to 2; Waiting, being 0, is the default.
 */
namespace HTTP
{
    public enum RequestState
    {
        Waiting,
        Reading,
        Done,
    }
}
