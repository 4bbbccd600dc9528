using System.Collections.Generic;

namespace Belviro.Social.Common
{
    /// <summary>
    /// Social Provider Delegations
    /// </summary>
    public delegate void SocialProviderDelegate(bool result);
    /// <summary>
    /// OnSharePostedHandler has the same signature as SocialProviderDelegate but is a distinct
    /// type. A method converts to either, but an instance of one cannot be assigned to the other.
    /// </summary>
    public delegate void OnSharePostedHandler(bool result);
    public delegate void OnUserInfoUpdatedHandler(UserInfo userInfo, bool picOnly);
    public delegate void OnProfilesUpdatedHandler(Dictionary<string, UserInfo> profileInfos);
    /// <summary>
    /// This delegate has the same parameter types as OnUserInfoUpdatedHandler, but its bool is
    /// named result rather than picOnly.
    /// </summary>
    public delegate void PictureDownloadedDelegate(UserInfo userInfo, bool result);
    /// <summary>
    /// This is yet another delegate that takes only a bool, and it is not interchangeable with the
    /// others.
    /// </summary>
    public delegate void OnAuthenticateCompleteHandler(bool success);
    public delegate void OnRequestsSentHandler(bool result, string requestId, List<string> to);

    /// <summary>
    /// Social provider interface
    /// </summary>
    public interface ISocialProvider
    {
        /// <summary>
        /// When the provider's logged-in user info is updated
        /// </summary>
        event OnUserInfoUpdatedHandler OnUserInfoUpdated;
        
        /// <summary>
        /// When a list of profiles is processed
        /// </summary>
        event OnProfilesUpdatedHandler OnProfilesUpdated;

        /// <summary>
        /// Returns true if the provider is logged in
        /// </summary>
        bool IsLoggedIn { get; }

        /// <summary>
        /// Returns true if the provider is initialised
        /// </summary>
        bool IsInitialised { get; }

        /// <summary>
        /// Gets the logged-in player's id
        /// </summary>
        string UserId { get; }

        /// <summary>
        /// Gets the logged-in player's name
        /// </summary>
        string Username { get; }

        /// <summary>
        /// Logs into provider
        /// </summary>
        void Login(SocialProviderDelegate callback);
        
        /// <summary>
        /// Logs out of provider
        /// </summary>
        void Logout();

        /// <summary>
        /// Refreshes the provider's information
        /// </summary>
        bool RefreshInfo(SocialProviderDelegate callback);

        /// <summary>
        /// Gets an icon for the given user
        /// </summary>
        bool GetProfilePicFor(string userId, PictureDownloadedDelegate callback);
    }
}
