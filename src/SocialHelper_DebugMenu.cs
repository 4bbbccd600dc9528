/*
 * Declares a MonoBehaviour whose OnEnable, OnDisable and debug-menu event handler all have empty
 * bodies.
 */
using UnityEngine;
using System;
using Belviro;
using Belviro.Core;
using Belviro.Social;
using Belviro.Social.Data;

public class SocialHelper_DebugMenu : MonoBehaviour
{
	#region MonoBehaviour

	private void OnEnable()
	{
	}
	
	private void OnDisable()
	{
	}
	
	#endregion
	#region Events

	private void OnDebugMenu(Enum evtType, GameObject gObj, params object[] parameters)
	{
	}
	
	#endregion
}
