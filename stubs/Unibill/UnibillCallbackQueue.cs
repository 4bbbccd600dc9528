// Stand-in for Unibill's hidden game object (Unibill): store answers are handed back to the game on a
// later frame, as the native billing services do. Nothing here talks to a store.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class UnibillCallbackQueue : MonoBehaviour
{
	private static UnibillCallbackQueue s_instance;

	private readonly List<Action> m_pending = new List<Action>();

	/// <summary>
	/// Queues an answer; it runs in the queue object's next Update, never inside the call that
	/// asked for it.
	/// </summary>
	internal static void Post(Action answer)
	{
		if (s_instance == null)
		{
			GameObject host = new GameObject("UnibillUnityUtil");
			UnityEngine.Object.DontDestroyOnLoad(host);
			s_instance = host.AddComponent<UnibillCallbackQueue>();
		}
		s_instance.m_pending.Add(answer);
	}

	private void Update()
	{
		if (m_pending.Count == 0)
		{
			return;
		}

		// Answers queued while these run wait for the next frame.
		List<Action> due = new List<Action>(m_pending);
		m_pending.Clear();
		foreach (Action answer in due)
		{
			try
			{
				answer();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
