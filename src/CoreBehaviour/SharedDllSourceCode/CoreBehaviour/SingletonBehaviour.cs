// Services are written as plain "SingletonBehaviour" from many namespaces (Belviro.*, HSecrets and the
// global namespace), most of which do not import this one; importing it everywhere makes the name
// reachable there.
global using CoreBehaviour.SharedDllSourceCode.CoreBehaviour;

using System;
using System.Collections;
using UnityEngine;

namespace CoreBehaviour.SharedDllSourceCode.CoreBehaviour
{
	/// <summary>
	/// Holds the WaitingFor record type. It sits on a base class because SingletonBehaviour
	/// exposes a property of the same name, and a class cannot declare both a nested type and a
	/// member called WaitingFor. Written as SingletonBehaviour.WaitingFor by its users.
	/// </summary>
	public abstract class SingletonBehaviourBase : MonoBehaviour
	{
		/// <summary>
		/// Records what a service is currently waiting for, so the splash screen can show why a
		/// service is not ready yet. Services set it before each wait and set their own type once
		/// they are doing their own work.
		/// </summary>
		public class WaitingFor
		{
			private Type m_isWaitingFor;

			public void SetIsWaitingFor<T>()
			{
				m_isWaitingFor = typeof(T);
			}

			/// <summary>
			/// The name of the type last set, or an empty string if nothing has been set.
			/// </summary>
			public string GetIsWaitingFor()
			{
				return m_isWaitingFor == null ? string.Empty : m_isWaitingFor.Name;
			}
		}
	}

	/// <summary>
	/// Base of the game's services. When it wakes, a service registers itself with
	/// Belviro.Core.SingletonManager (one service per type) and starts CoroutineInitialise(), which
	/// must set IsReady once the service can be used. Destroying the service removes it from the
	/// manager again.
	/// </summary>
	public abstract class SingletonBehaviour : SingletonBehaviourBase
	{
		private readonly SingletonBehaviourBase.WaitingFor m_waitingFor = new SingletonBehaviourBase.WaitingFor();

		public bool IsReady { get; protected set; }

		public new SingletonBehaviourBase.WaitingFor WaitingFor
		{
			get { return m_waitingFor; }
		}

		protected virtual void Awake()
		{
			Belviro.Core.SingletonManager.Register(this);
			StartCoroutine(CoroutineInitialise());
		}

		protected virtual void OnDestroy()
		{
			Belviro.Core.SingletonManager.Unregister(this);
		}

		/// <summary>
		/// Waits for the services this one needs and sets IsReady at the end. A service with
		/// nothing to wait for is ready at once.
		/// </summary>
		public virtual IEnumerator CoroutineInitialise()
		{
			IsReady = true;
			yield break;
		}
	}
}
