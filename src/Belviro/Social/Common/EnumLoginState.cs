namespace Belviro.Social.Common
{
    /// <summary>
    /// Whether the last login to a social provider succeeded, stored as an int in PlayerPrefs
    /// under the manager's PlayerPrefsAuthenticationKey.
    /// </summary>
    public enum EnumLoginState
    {
        DidNotLogin = 0,
        DidLoginSuccessfully = 1
    }
}
