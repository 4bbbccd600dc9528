namespace Belviro
{
    /// <summary>
    /// The build profile a build was made for (ApplicationSettings.friendlyProfileName). Invalid
    /// means the settings named none.
    /// </summary>
    public enum ProfileFriendlyName
    {
        Invalid,
        Development,
        Test,
        QA,
        QABelviroInternetMicrosoft,
        Proto,
        Distribution,
        RELEASE_PRODUCTION
    }
}
