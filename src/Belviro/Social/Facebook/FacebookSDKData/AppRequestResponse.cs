/*
 * Serializable data holders for an app-request list; each entry records application, sender,
 * recipient, message, data, creation time and type.
 */
using System;
using System.Collections.Generic;

namespace Belviro.Social.Facebook.FacebookSDKData
{
	[Serializable]
	public class AppRequest
	{
		public string id;
		public FBApplication application;
		public Person from;
		public Person to;
		public string message;
		public string data;
		public DateTime created_time;
		public string type;

        /// <summary>
        /// True only when the request carries a sender.
        /// </summary>
        public bool IsUserToUserRequest()
        {
            return from != null;
        }
	}

	[Serializable]
	public class AppRequestResponse
	{
		public List<AppRequest> data;
	}
}
