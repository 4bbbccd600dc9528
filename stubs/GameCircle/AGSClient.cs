// Stand-in for the Amazon GameCircle plugin (AGSClient, AmazonLogging, GameCirclePopupLocation): the
// service client. GameCircle runs only on Amazon devices, so the service never becomes ready; the
// pop-up settings it is given change nothing.
using System;

public static class AGSClient
{
	// Never raised here: the service is not ready on this device.
#pragma warning disable 0067
	public static event Action ServiceReadyEvent;
#pragma warning restore 0067

	public static event Action<string> ServiceNotReadyEvent;

	public static AmazonLogging.AmazonLoggingLevel errorLevel = AmazonLogging.AmazonLoggingLevel.Silent;

	public static void SetPopUpEnabled(bool enabled)
	{
	}

	public static void SetPopUpLocation(GameCirclePopupLocation location)
	{
	}

	/// <summary>
	/// What the plugin reports when it is started on a device without GameCircle.
	/// </summary>
	internal static void RaiseServiceNotReady(string error)
	{
		Action<string> handler = ServiceNotReadyEvent;
		if (handler != null)
		{
			handler(error);
		}
	}
}

public class AmazonLogging
{
	public enum AmazonLoggingLevel
	{
		Silent,
		Verbose
	}
}

public enum GameCirclePopupLocation
{
	TOP_CENTER
}
