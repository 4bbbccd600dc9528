namespace Belviro
{
    /// <summary>
    /// The kind of signing profile a build was made with (ApplicationSettings.profileType); shown
    /// by ProvisionProfileTag and sent to the servers with each request.
    /// </summary>
    public enum ProfileType
    {
        Invalid,
        Development,
        AdHoc,
        Distribution
    }
}
