/*
 * A serializable class whose public int fields each hold a value for one named permission.
 */
namespace Belviro.Social.Facebook.FacebookSDKData
{
    [System.Serializable]
    public class Permissions
    {
        /// <summary>
        /// Each field is an int rather than a bool, and defaults to zero when unset.
        /// </summary>
        public int installed;
        public int basic_info;
        public int public_profile;
        public int create_note;
        public int photo_upload;
        public int publish_actions;
        public int publish_checkins;
        public int publish_stream;
        public int status_update;
        public int share_item;
        public int video_upload;
        public int email;
        public int user_friends;
    }
}
