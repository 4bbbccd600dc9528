// Stand-in for the Facebook Unity SDK (FB): a sign-in service that initialises but is never logged
// in. Every call that takes a callback is answered on a later frame with an error result; nothing is
// sent to Facebook.
using System.Collections.Generic;
using Facebook;
using UnityEngine;

public static class FB
{
	private const string NotLoggedIn = "Facebook is not available: no account can be signed in here";

	public static bool HasInitBeenCalled { get; private set; }

	public static bool IsLoggedIn
	{
		get { return false; }
	}

	/// <summary>
	/// Empty while nobody is logged in, as in the SDK.
	/// </summary>
	public static string UserId
	{
		get { return string.Empty; }
	}

	/// <summary>
	/// The SDK itself initialises without an account, so the init callback does run.
	/// </summary>
	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		HasInitBeenCalled = true;
		if (onInitComplete != null)
		{
			Engine.Later(() => onInitComplete());
		}
	}

	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		AnswerWithError(callback, "login");
	}

	public static void Logout()
	{
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		AnswerWithError(callback, method + " " + query);
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback, WWWForm formData)
	{
		AnswerWithError(callback, method + " " + query);
	}

	public static void AppRequest(
		string message,
		string[] to = null,
		List<object> filters = null,
		string[] excludeIds = null,
		int? maxRecipients = null,
		string data = "",
		string title = "",
		FacebookDelegate callback = null)
	{
		AnswerWithError(callback, "app request");
	}

	public static void Feed(
		string toId = "",
		string link = "",
		string linkName = "",
		string linkCaption = "",
		string linkDescription = "",
		string picture = "",
		string mediaSource = "",
		string actionName = "",
		string actionLink = "",
		string reference = "",
		Dictionary<string, string[]> properties = null,
		FacebookDelegate callback = null)
	{
		AnswerWithError(callback, "feed");
	}

	/// <summary>
	/// A null callback is allowed; there is nothing to answer then.
	/// </summary>
	public static void GetDeepLink(FacebookDelegate callback)
	{
		AnswerWithError(callback, "deep link");
	}

	public static void ActivateApp()
	{
	}

	private static void AnswerWithError(FacebookDelegate callback, string what)
	{
		if (callback == null)
		{
			return;
		}

		FBResult result = new FBResult(string.Empty, NotLoggedIn + " (" + what + ")");
		Engine.Later(() => callback(result));
	}
}
