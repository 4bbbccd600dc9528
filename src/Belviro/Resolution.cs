namespace Belviro
{
    /// <summary>
    /// The texture resolution a build was made for (ApplicationSettings.resolution); shown by
    /// ProvisionProfileTag and sent to the servers with each request.
    /// </summary>
    public enum Resolution
    {
        Invalid,
        SD,
        HD
    }
}
