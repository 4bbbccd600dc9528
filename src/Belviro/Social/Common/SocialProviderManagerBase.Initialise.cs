/*
 * Picks the manager's provider from AllProviders<T>() as the manager initialises and subscribes
 * the manager's handlers to that provider's profile and user info events, so the provider's
 * updates reach the manager.
 */
namespace Belviro.Social.Common
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    using HSecrets;
    using Belviro.Core;
    
    /// <summary>
    /// Represents an abstract social provider manager.
    /// </summary>
    public abstract partial class SocialProviderManagerBase<T>
    {
        protected override void Initialise()
        {
            base.Initialise();

            // Only the first provider is used; any others are ignored.
            foreach (var provider in AllProviders<T>())
            {
                m_provider = provider;
                break;
            }

            if (m_provider == null)
            {
                Logging.LogWarning(ProviderName + ": Failed to find a GameCircle provider");
            }
            else
            {
                // Hooked up only when a provider was found, so nothing is subscribed while
                // m_provider is null.
                m_provider.OnProfilesUpdated += m_provider_OnProfilesUpdated;
                m_provider.OnUserInfoUpdated += m_provider_OnUserInfoUpdated;
            }
        }
    }
}
