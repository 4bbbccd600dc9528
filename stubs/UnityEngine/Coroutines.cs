// Stand-in for the Unity engine (UnityEngine): coroutines and what they can wait for
// (YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation) and the
// scheduler that resumes them frame by frame.
//
// A coroutine runs to its first yield when started. Then: `null` (or any other value) waits for
// the next frame; WaitForSeconds waits for game time (scaled); WaitForEndOfFrame resumes after
// LateUpdate of the current frame; a Coroutine or a nested IEnumerator is waited for, and the
// waiting coroutine resumes as soon as it ends; an AsyncOperation is waited for until done; a WWW
// resumes it on the next frame, which waits (in real time) for the request to finish.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_routine;
		internal readonly string m_methodName;
		internal bool m_finished;
		internal CoroutineScheduler.WaitKind m_wait;
		internal int m_resumeFrame;
		internal double m_resumeTime;
		internal object m_waitObject;
		internal List<Coroutine> m_waiters;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_owner = owner;
			m_routine = routine;
			m_methodName = methodName;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>
	/// The progress of a level load or an unload; done from the frame the work was carried out.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		private bool m_isDone;
		private bool m_allowSceneActivation = true;
		private int m_doneFrame = -1;

		internal AsyncOperation()
		{
		}

		/// <summary>An operation that is done from the given frame on.</summary>
		internal AsyncOperation(int doneFrame)
		{
			m_doneFrame = doneFrame;
		}

		public bool isDone
		{
			get { return m_isDone || (m_doneFrame >= 0 && Engine.FrameCount >= m_doneFrame); }
		}

		/// <summary>
		/// While false, a level load waits before it replaces the scene.
		/// </summary>
		public bool allowSceneActivation
		{
			get { return m_allowSceneActivation; }
			set { m_allowSceneActivation = value; }
		}

		internal void Internal_SetDone()
		{
			m_isDone = true;
		}
	}

	internal static class CoroutineScheduler
	{
		internal enum WaitKind
		{
			Frame,
			Seconds,
			EndOfFrame,
			Coroutine,
			WWW,
			AsyncOperation
		}

		private static readonly List<Coroutine> s_running = new List<Coroutine>();
		private static List<Coroutine> s_endOfFrame = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine coroutine = new Coroutine(owner, routine, methodName);
			s_running.Add(coroutine);
			Advance(coroutine);
			return coroutine;
		}

		/// <summary>
		/// Runs the coroutine to its next yield and records what it waits for.
		/// </summary>
		private static void Advance(Coroutine coroutine)
		{
			while (!coroutine.m_finished)
			{
				bool moved;
				try
				{
					moved = coroutine.m_routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(coroutine);
					return;
				}
				if (coroutine.m_finished)
				{
					// Stopped from inside its own step.
					return;
				}
				if (!moved)
				{
					Finish(coroutine);
					return;
				}
				if (Wait(coroutine, coroutine.m_routine.Current))
				{
					return;
				}
			}
		}

		/// <summary>
		/// Sets what the coroutine waits for; false when it may go on at once (it yielded a
		/// coroutine that has already ended).
		/// </summary>
		private static bool Wait(Coroutine coroutine, object yielded)
		{
			coroutine.m_waitObject = yielded;
			coroutine.m_resumeFrame = Engine.FrameCount + 1;

			if (yielded is WaitForSeconds)
			{
				coroutine.m_wait = WaitKind.Seconds;
				coroutine.m_resumeTime = Time.Internal_timeDouble + ((WaitForSeconds)yielded).m_Seconds;
				return true;
			}
			if (yielded is WaitForEndOfFrame)
			{
				coroutine.m_wait = WaitKind.EndOfFrame;
				s_endOfFrame.Add(coroutine);
				return true;
			}
			if (yielded is Coroutine || yielded is IEnumerator)
			{
				Coroutine inner = yielded as Coroutine;
				if (inner == null)
				{
					inner = Start(coroutine.m_owner, (IEnumerator)yielded, null);
				}
				if (inner.m_finished)
				{
					return false;
				}
				coroutine.m_wait = WaitKind.Coroutine;
				coroutine.m_waitObject = inner;
				if (inner.m_waiters == null)
				{
					inner.m_waiters = new List<Coroutine>();
				}
				inner.m_waiters.Add(coroutine);
				return true;
			}
			if (yielded is WWW)
			{
				coroutine.m_wait = WaitKind.WWW;
				return true;
			}
			if (yielded is AsyncOperation)
			{
				coroutine.m_wait = WaitKind.AsyncOperation;
				return true;
			}
			coroutine.m_wait = WaitKind.Frame;
			return true;
		}

		/// <summary>
		/// Ends a coroutine that ran out (or threw) and resumes at once the coroutines waiting for it.
		/// </summary>
		private static void Finish(Coroutine coroutine)
		{
			coroutine.m_finished = true;
			List<Coroutine> waiters = coroutine.m_waiters;
			coroutine.m_waiters = null;
			if (waiters == null)
			{
				return;
			}
			foreach (Coroutine waiter in waiters)
			{
				if (!waiter.m_finished && waiter.m_wait == WaitKind.Coroutine && waiter.m_waitObject == coroutine)
				{
					Advance(waiter);
				}
			}
		}

		private static bool IsReady(Coroutine coroutine)
		{
			if (Engine.FrameCount < coroutine.m_resumeFrame)
			{
				return false;
			}
			switch (coroutine.m_wait)
			{
				case WaitKind.Frame:
					return true;
				case WaitKind.Seconds:
					return Time.Internal_timeDouble >= coroutine.m_resumeTime;
				case WaitKind.WWW:
					((WWW)coroutine.m_waitObject).Internal_WaitUntilDone();
					return true;
				case WaitKind.AsyncOperation:
					return ((AsyncOperation)coroutine.m_waitObject).isDone;
				default:
					return false;
			}
		}

		/// <summary>
		/// The frame's coroutine step (after Update): resumes every coroutine whose wait is over.
		/// </summary>
		internal static void RunPhase()
		{
			int count = s_running.Count;
			for (int i = 0; i < count; i++)
			{
				Coroutine coroutine = s_running[i];
				if (coroutine.m_finished)
				{
					continue;
				}
				if (coroutine.m_owner.Internal_destroyed)
				{
					coroutine.m_finished = true;
					continue;
				}
				if (IsReady(coroutine))
				{
					Advance(coroutine);
				}
			}
			s_running.RemoveAll(c => c.m_finished);
		}

		/// <summary>
		/// Resumes the coroutines that yielded WaitForEndOfFrame before this point of the frame.
		/// </summary>
		internal static void RunEndOfFrame()
		{
			List<Coroutine> due = s_endOfFrame;
			s_endOfFrame = new List<Coroutine>();
			foreach (Coroutine coroutine in due)
			{
				if (!coroutine.m_finished && coroutine.m_wait == WaitKind.EndOfFrame && !coroutine.m_owner.Internal_destroyed)
				{
					Advance(coroutine);
				}
			}
		}

		internal static void Stop(MonoBehaviour owner, Coroutine routine)
		{
			if (routine != null && ReferenceEquals(routine.m_owner, owner))
			{
				routine.m_finished = true;
			}
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine coroutine in s_running)
			{
				if (ReferenceEquals(coroutine.m_owner, owner) && coroutine.m_methodName == methodName)
				{
					coroutine.m_finished = true;
				}
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine coroutine in s_running)
			{
				if (ReferenceEquals(coroutine.m_owner, owner))
				{
					coroutine.m_finished = true;
				}
			}
		}

		internal static void Clear()
		{
			s_running.Clear();
			s_endOfFrame = new List<Coroutine>();
		}
	}
}
