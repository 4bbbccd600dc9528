/*
 * Serializable holder for an application's name, canvas name and id.
 */
using System;

namespace Belviro.Social.Facebook.FacebookSDKData
{
	[Serializable]
	public class FBApplication
	{
		public string name;
		public string canvas_name;
		public string id;
	}
}
