namespace Belviro.Social.Common
{
    using UnityEngine;
    
    /// <summary>
    /// Represents information about a user
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// Setters accept null, but the getters return an empty string in its place.
        /// </summary>
        private string m_id = string.Empty;
        private string m_name = string.Empty;
        private string m_gender = string.Empty;

        /// <summary>
        /// Whether the user is the player
        /// </summary>
        public bool IsPlayer;

        /// <summary>
        /// The profile picture of the user
        /// </summary>
        public Texture2D ProfilePic;

        /// <summary>
        /// The social service provider that this info comes from
        /// </summary>
        public SocialProviderType SocialProviderType;

        /// <summary>
        /// The unique ID of the user
        /// </summary>
        public string Id 
        { 
            get
            {
                // Normalises a null id to an empty string so callers can compare ids without null
                // checks.
                if (string.IsNullOrEmpty(m_id))
                {
                    return string.Empty;
                }
                else
                {
                    return m_id;
                }
            }
            set 
            { 
                m_id = value;
            }
        }

        /// <summary>
        /// The name of the user
        /// </summary>
        public string Name 
        { 
            get
            {
                // A null name reads back as an empty string.
                if (string.IsNullOrEmpty(m_name))
                {
                    return string.Empty;
                }
                else
                {
                    return m_name;
                }
            }
            set 
            { 
                m_name = value;
            }
        }

        /// <summary>
        /// The gender of the user
        /// </summary>
        public string Gender 
        { 
            get
            {
                // A null gender reads back as an empty string.
                if (string.IsNullOrEmpty(m_gender))
                {
                    return string.Empty;
                }
                else
                {
                    return m_gender;
                }
            }
            set
            {
                m_gender = value;
            }
        }
    }
}
