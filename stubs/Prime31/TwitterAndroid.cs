// Stand-in for Prime31's Twitter plugin for Android (Prime31.TwitterAndroid): answers as a
// signed-out user. A login attempt fails, and every request or status
// update fails, through TwitterManager's events on a later frame; nothing is sent anywhere.
using System.Collections.Generic;

namespace Prime31
{
	public static class TwitterAndroid
	{
		private const string NotAvailable = "Twitter is not available: no account can be signed in here";

		public static void init(string consumerKey, string consumerSecret, string urlScheme)
		{
		}

		public static bool isLoggedIn()
		{
			return false;
		}

		/// <summary>
		/// No login dialog can be shown, so the attempt fails through loginFailedEvent.
		/// </summary>
		public static void showLoginDialog(bool useExternalBrowserIfRequired)
		{
			UnityEngine.Engine.Later(() => TwitterManager.RaiseLoginFailed(NotAvailable));
		}

		public static void logout()
		{
		}

		public static void performRequest(string methodType, string path, Dictionary<string, string> parameters)
		{
			UnityEngine.Engine.Later(() => TwitterManager.RaiseRequestDidFail(NotAvailable + " (" + methodType + " " + path + ")"));
		}

		public static void postStatusUpdate(string status)
		{
			UnityEngine.Engine.Later(() => TwitterManager.RaiseRequestDidFail(NotAvailable + " (status update)"));
		}

		public static void postStatusUpdate(string status, byte[] image)
		{
			UnityEngine.Engine.Later(() => TwitterManager.RaiseRequestDidFail(NotAvailable + " (status update with image)"));
		}
	}
}
