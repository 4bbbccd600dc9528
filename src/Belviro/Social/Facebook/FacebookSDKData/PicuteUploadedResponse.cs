/*
 * Serializable holder for the id returned by a picture upload.
 */
using System;

namespace Belviro.Social.Facebook.FacebookSDKData
{
	[Serializable]
	public class PicuteUploadedResponse
	{
		public string id;
	}
}
