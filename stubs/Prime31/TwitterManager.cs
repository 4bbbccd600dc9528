// Stand-in for Prime31's Twitter plugin (Prime31.TwitterManager): the static events through which
// the plugin reports login and request outcomes. Only TwitterAndroid raises them, always with a
// failure, since no Twitter account can be reached here.
using System;

namespace Prime31
{
	public static class TwitterManager
	{
		// Success events are part of the plugin's surface but are never raised here.
#pragma warning disable 0067
		public static event Action<string> loginSucceededEvent;

		public static event Action<string> loginFailedEvent;

		public static event Action<object> requestDidFinishEvent;

		public static event Action<string> requestDidFailEvent;

		public static event Action<bool> tweetSheetCompletedEvent;
#pragma warning restore 0067

		internal static void RaiseLoginFailed(string error)
		{
			Action<string> handler = loginFailedEvent;
			if (handler != null)
			{
				handler(error);
			}
		}

		internal static void RaiseRequestDidFail(string error)
		{
			Action<string> handler = requestDidFailEvent;
			if (handler != null)
			{
				handler(error);
			}
		}
	}
}
