using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Belviro
{
    /// <summary>
    /// A service that hands its work to the provider components (ProviderBase) on its object and
    /// its children. Initialise collects and initialises them; the default CoroutineInitialise
    /// does that and becomes ready once every provider is ready.
    /// </summary>
    public class ProviderManager : SingletonBehaviour
    {
        /// <summary>
        /// Null until Initialise has run; then the providers in the order they were found.
        /// </summary>
        protected List<ProviderBase> m_providers;

        public override IEnumerator CoroutineInitialise()
        {
            Initialise();

            foreach (ProviderBase provider in m_providers)
            {
                while (!provider.IsReady)
                {
                    yield return null;
                }
            }

            IsReady = true;
        }

        /// <summary>
        /// Finds the providers on this object and its active children and initialises each one
        /// with this manager's WaitingFor record.
        /// </summary>
        protected virtual void Initialise()
        {
            m_providers = new List<ProviderBase>(GetComponentsInChildren<ProviderBase>());

            Logging.Log(GetType().Name + ": Found " + m_providers.Count + " providers");

            foreach (ProviderBase provider in m_providers)
            {
                provider.Initialise(WaitingFor);
            }
        }

        /// <summary>
        /// The providers that are a T, in provider order; empty before Initialise.
        /// </summary>
        public List<T> AllProviders<T>() where T : ProviderBase
        {
            List<T> providers = new List<T>();
            if (m_providers != null)
            {
                foreach (ProviderBase provider in m_providers)
                {
                    T typedProvider = provider as T;
                    if (typedProvider != null)
                    {
                        providers.Add(typedProvider);
                    }
                }
            }
            return providers;
        }
    }
}
