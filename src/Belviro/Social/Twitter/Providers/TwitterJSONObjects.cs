/*
 * Data shapes for Twitter API responses. JSONSerialiserAlternative.Parse fills them from
 * re-serialised Prime31 JSON, and P31TwitterProvider reads user ids, names, picture URLs and
 * paging cursors from them.
 */
using System;
using System.Collections.Generic;
using Prime31;
using Belviro.Social.Common;
using UnityEngine;

namespace Belviro.Social.Twitter.Providers
{
    [Serializable]
    public class TwitterUserIdListObject
    {
        /// <summary>
        /// ids and ids_str stay null when their key is absent; the provider checks for that before
        /// adding them.
        /// </summary>
        public List<string> ids = null;
        public List<string> ids_str = null;
        public string next_cursor_str = null;
        public string previous_cursor_str = null;
    }

    [Serializable]
    public class TwitterUserObject
    {
        public string id_str = null;
        public string name = null;
        public string screen_name = null;
        public string profile_image_url = null;
        public string profile_image_url_https = null;
    }

    [Serializable]
    public class TwitterUsersObject
    {
        public List<TwitterUserObject> users = null;
        public long next_cursor = 0;
        public long previous_cursor = 0;
    }



}
