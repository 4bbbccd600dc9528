using System.Collections.Generic;

namespace Belviro.Social.Common
{
    /// <summary>
    /// Base for social network providers; subclasses implement login and profile fetching and
    /// raise events through the Fire helpers. Profiles they learn about are kept in m_profileInfo
    /// keyed by user id.
    /// </summary>
    public abstract class SocialProviderBase : ProviderBase, ISocialProvider
    {
        public event OnUserInfoUpdatedHandler OnUserInfoUpdated;
        public event OnProfilesUpdatedHandler OnProfilesUpdated;

        /// <summary>
        /// Set by the subclass once its SDK has finished starting up.
        /// </summary>
        public bool IsInitialised { get; protected set; }

        public abstract bool IsLoggedIn { get; }

        public abstract string UserId { get; }
        public abstract string Username { get; }

        /// <summary>
        /// Cache of profiles keyed by user id; passed as is to OnProfilesUpdated listeners, who
        /// should not modify it.
        /// </summary>
        protected readonly Dictionary<string, UserInfo> m_profileInfo = new Dictionary<string, UserInfo>();

        protected SocialProviderBase()
        {
        }

        public abstract void Login(SocialProviderDelegate callback);

        /// <summary>
        /// Clears cached profiles; overrides should call this so a later user does not see the
        /// previous user's friends.
        /// </summary>
        public virtual void Logout()
        {
            m_profileInfo.Clear();
        }

        public abstract bool RefreshInfo(SocialProviderDelegate callback);

        public abstract bool GetProfilePicFor(string userId, PictureDownloadedDelegate callback);

        protected void FireOnUserInfoUpdated(UserInfo userInfo, bool picOnly)
        {
            if (OnUserInfoUpdated != null)
            {
                OnUserInfoUpdated(userInfo, picOnly);
            }
        }

        protected void FireOnProfilesUpdated()
        {
            if (OnProfilesUpdated != null)
            {
                OnProfilesUpdated(m_profileInfo);
            }
        }
    }
}
