// Stand-in for the Amazon GameCircle plugin (AGSClient, AmazonLogging, GameCirclePopupLocation): the
// service client. GameCircle runs only on Amazon devices, so the service never becomes ready; the
// pop-up and logging settings it is given are remembered.
using System;

public static class AGSClient
{
	// Never raised here: the service is not ready on this device.
#pragma warning disable 0067
	public static event Action ServiceReadyEvent;
#pragma warning restore 0067

	public static event Action<string> ServiceNotReadyEvent;

	public static AmazonLogging.AmazonLoggingLevel errorLevel = AmazonLogging.AmazonLoggingLevel.Silent;

	public static bool PopUpEnabled { get; private set; }

	public static GameCirclePopupLocation PopUpLocation { get; private set; }

	public static void SetPopUpEnabled(bool enabled)
	{
		PopUpEnabled = enabled;
	}

	public static void SetPopUpLocation(GameCirclePopupLocation location)
	{
		PopUpLocation = location;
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
