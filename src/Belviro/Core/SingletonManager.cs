using System;
using System.Collections.Generic;

namespace Belviro.Core
{
	/// <summary>
	/// Registry of the running services (SingletonBehaviours), one per type, in the order they
	/// woke. Services add themselves in Awake and remove themselves in OnDestroy; lookups are by
	/// the exact type of the service.
	/// </summary>
	public static class SingletonManager
	{
		private static readonly List<SingletonBehaviour> CoreBehaviours = new List<SingletonBehaviour>();
		private static readonly Dictionary<Type, SingletonBehaviour> CoreBehavioursByType = new Dictionary<Type, SingletonBehaviour>();

		/// <summary>
		/// Called by SingletonBehaviour.Awake. A second service of a type that is already
		/// registered takes its place, and the error is logged.
		/// </summary>
		public static void Register(SingletonBehaviour singletonBehaviour)
		{
			Type type = singletonBehaviour.GetType();

			SingletonBehaviour existing;
			if (CoreBehavioursByType.TryGetValue(type, out existing))
			{
				Logging.LogError("SingletonManager: Replacing the registered " + type.Name + " on " + existing.name + " with the one on " + singletonBehaviour.name);
				CoreBehaviours.Remove(existing);
			}

			CoreBehavioursByType[type] = singletonBehaviour;
			CoreBehaviours.Add(singletonBehaviour);
		}

		/// <summary>
		/// Called by SingletonBehaviour.OnDestroy. Only removes the service if it is the one
		/// registered for its type.
		/// </summary>
		public static void Unregister(SingletonBehaviour singletonBehaviour)
		{
			Type type = singletonBehaviour.GetType();

			SingletonBehaviour existing;
			if (CoreBehavioursByType.TryGetValue(type, out existing) && ReferenceEquals(existing, singletonBehaviour))
			{
				CoreBehavioursByType.Remove(type);
				CoreBehaviours.Remove(singletonBehaviour);
			}
		}

		/// <summary>
		/// The registered service of type T, or null when there is none.
		/// </summary>
		public static T Get<T>() where T : SingletonBehaviour
		{
			SingletonBehaviour singletonBehaviour;
			if (CoreBehavioursByType.TryGetValue(typeof(T), out singletonBehaviour))
			{
				return (T)singletonBehaviour;
			}
			return null;
		}

		/// <summary>
		/// True when a service of type T is registered and has finished initialising.
		/// </summary>
		public static bool IsReady<T>() where T : SingletonBehaviour
		{
			T singletonBehaviour = Get<T>();
			return singletonBehaviour != null && singletonBehaviour.IsReady;
		}

		/// <summary>
		/// True when a registered service that implements T has finished initialising; for
		/// services known only by an interface.
		/// </summary>
		public static bool IsReadyFromInterface<T>() where T : class
		{
			foreach (SingletonBehaviour singletonBehaviour in CoreBehaviours)
			{
				if (singletonBehaviour != null && singletonBehaviour is T && singletonBehaviour.IsReady)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Calls the handler once for each registered service, in registration order.
		/// </summary>
		public static void IterateServices(Action<SingletonBehaviour> handler)
		{
			// A copy, so the handler may cause services to register or go away.
			foreach (SingletonBehaviour singletonBehaviour in CoreBehaviours.ToArray())
			{
				handler(singletonBehaviour);
			}
		}

		public static int GetTotalNumberOfServices()
		{
			return CoreBehaviours.Count;
		}

		/// <summary>
		/// True when every registered service is ready (also when none are registered).
		/// </summary>
		public static bool AllServicesReady()
		{
			foreach (SingletonBehaviour singletonBehaviour in CoreBehaviours)
			{
				if (singletonBehaviour != null && !singletonBehaviour.IsReady)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Forgets every service, e.g. before the object holding them is destroyed on a restart.
		/// </summary>
		public static void Clear()
		{
			CoreBehaviours.Clear();
			CoreBehavioursByType.Clear();
		}
	}
}
