/*
 * Serializable holder for the request value and recipient list returned after sending.
 */
using System;
using System.Collections.Generic;

namespace Belviro.Social.Facebook.FacebookSDKData
{
	[Serializable]
	public class SendRequestResponse
	{
		public string request;
		public List<string> to;
	}
}
