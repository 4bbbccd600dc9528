/*
 * Converts a second count to a zero-padded hours:minutes:seconds string using integer division.
 */
using System;
using UnityEngine;
using HSecrets;

public static class StringHelper
{
	public static String GetTimeStringFromSeconds(int secondsLeft)
	{
		int hours = secondsLeft / (60 * 60);
		int secondsRemaining = secondsLeft - ((hours * 60) * 60);
		int minutes = secondsRemaining / 60;
		secondsRemaining = secondsRemaining - (minutes * 60);
		// For example, 3725 gives 1 hour, leaving 125, which gives 2 minutes and 5 seconds,
		// formatted as "01:02:05".
		String timeString = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, secondsRemaining);
		
		return timeString;
	}
}
