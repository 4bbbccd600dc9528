/*
 * Waits until the localisation and settings singletons are ready, then copies the current tip text
 * from settings into the UILabel on the same object. It copies it again on each locale change
 * until the object is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Belviro;
using Belviro.Core;
using HSecrets;

namespace Belviro.Localisation
{
    public class LoadingScreenTipsLocaliser : MonoBehaviour
    {
        private LocalisationBehaviour m_localisation = null;
        /// <summary>
        /// Polls once per frame and subscribes only after both singletons report ready, so
        /// UpdateLabels never runs before SettingData exists.
        /// </summary>
        IEnumerator Start()
        {
            while (!SingletonManager.IsReady<LocalisationBehaviour>())
            {
                yield return null;
            }

            while (!SingletonManager.IsReady<SettingData>())
            {
                yield return null;
            }

            m_localisation = SingletonManager.Get<LocalisationBehaviour>();
            if (null != m_localisation)
            {
                m_localisation.LocaleChanged += Localisation_LocaleChanged;
            }
            UpdateLabels();
        }

        private void Localisation_LocaleChanged()
        {
            UpdateLabels();
        }
   
        private void UpdateLabels()
        {
            var settingsData = SingletonManager.Get<SettingData>();

            var newLocalisedText = settingsData.GetTipText();
            // A null or empty tip leaves the label's existing text untouched.
            if (string.IsNullOrEmpty(newLocalisedText))
                return;

            var label = GetComponent<UILabel>();
            if (null != label.gameObject)
            {
                label.text = newLocalisedText;
            }
        }

        private void OnDisable()
        {
            if (m_localisation != null)
            {
            	m_localisation.LocaleChanged -= Localisation_LocaleChanged;
            }
        }

    }
}
