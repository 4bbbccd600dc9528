// Stand-in for Prime31's Etcetera plugin for Android (EtceteraAndroid, EtceteraAndroidManager):
// the display settings it is given change nothing; no alert is ever shown, so none is cancelled.
using System;

public static class EtceteraAndroid
{
	public static void setSystemUiVisibilityToLowProfile(bool useLowProfile)
	{
	}

	public static void setAlertDialogTheme(int theme)
	{
	}
}

public static class EtceteraAndroidManager
{
	// No alert is shown here, so this is never raised.
#pragma warning disable 0067
	public static event Action alertCancelledEvent;
#pragma warning restore 0067
}
