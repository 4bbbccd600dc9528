using UnityEngine;

namespace Belviro
{
    /// <summary>
    /// Base of the components that do a manager's work for one platform or service (a store, an
    /// achievement service, a social network ...). The ProviderManager on the same object finds
    /// them and calls Initialise, handing over its WaitingFor record; a provider sets IsReady
    /// itself once it has finished starting up.
    /// </summary>
    public abstract class ProviderBase : MonoBehaviour
    {
        public bool IsReady { get; protected set; }

        /// <summary>
        /// The WaitingFor record of the manager that initialised this provider, so the provider
        /// can report what it waits for on the manager's behalf. Null until Initialise.
        /// </summary>
        protected SingletonBehaviour.WaitingFor WaitingFor { get; private set; }

        /// <summary>
        /// Name used in logs and to look up the provider's settings.
        /// </summary>
        protected abstract string ProviderName { get; }

        public virtual void Initialise(SingletonBehaviour.WaitingFor waitingFor)
        {
            Logging.Log("ProviderBase: Initialise " + ProviderName);

            WaitingFor = waitingFor;
        }
    }
}
