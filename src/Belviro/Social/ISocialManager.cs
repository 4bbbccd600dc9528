/*
 * Declares the social callback delegates, all returning void, and a manager interface whose four
 * events use the synced, profile, requests-updated and border-data delegates.
 */
using Belviro.Social.Common;
using Belviro.Social.Data;

namespace Belviro.Social
{
    /// <summary>
    /// Social manager events
    /// </summary>
    public delegate void OnSocialSyncedHandler();
    public delegate void OnUserProfileUpdatedHandler(UserProfile userProfile);
    public delegate void OnBorderDataUpdatedHandler();
    public delegate void OnSocialRequestsSentHandler(bool result);
    /// <summary>
    /// Handlers receive the request together with a parameterless callback, typed as
    /// OnSocialRequestsUpdatedHandler, that the parameter name marks as the one to call when
    /// finished.
    /// </summary>
    public delegate void OnSocialRequestProcessedHandler(SocialRequest request, OnSocialRequestsUpdatedHandler finishedCallback);
    public delegate void OnSocialRequestsUpdatedHandler();
    public delegate void OnSocialPostShareCompletedHandler(bool result);
    public delegate void OnSocialLoginHandler(bool result);

    public interface ISocialManager
    {
        event OnSocialSyncedHandler OnSocialSynced;
        event OnUserProfileUpdatedHandler OnUserProfileUpdated;
        event OnSocialRequestsUpdatedHandler OnSocialRequestsUpdated;
        event OnBorderDataUpdatedHandler OnBorderDataUpdated;
    }
}
