namespace Twitter
{
    /// <summary>
    /// Called when an access token request completes
    /// </summary>
    public delegate void AccessTokenCallback(bool success, AccessTokenResponse response);

    /// <summary>
    /// Called when posting a tweet completes
    /// </summary>
    public delegate void PostTweetCallback(bool success);

    /// <summary>
    /// Called when a request token request completes
    /// </summary>
    public delegate void RequestTokenCallback(bool success, RequestTokenResponse response);
}
