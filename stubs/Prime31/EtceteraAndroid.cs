// Stand-in for Prime31's Etcetera plugin for Android (EtceteraAndroid, EtceteraAndroidManager):
// remembers the display settings it is given; no alert is ever shown, so none is cancelled.
using System;

public static class EtceteraAndroid
{
	public static bool IsSystemUiLowProfile { get; private set; }

	public static int AlertDialogTheme { get; private set; }

	public static void setSystemUiVisibilityToLowProfile(bool useLowProfile)
	{
		IsSystemUiLowProfile = useLowProfile;
	}

	public static void setAlertDialogTheme(int theme)
	{
		AlertDialogTheme = theme;
	}
}

public static class EtceteraAndroidManager
{
	// No alert is shown here, so this is never raised.
#pragma warning disable 0067
	public static event Action alertCancelledEvent;
#pragma warning restore 0067
}
