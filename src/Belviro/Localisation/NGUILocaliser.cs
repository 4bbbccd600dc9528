/*
 * Sets the attached UILabel's text from a serialized named-text key, looking the key up through
 * the localisation singleton once it is ready and again on every locale change. An empty key is
 * only logged, and the component then never subscribes. A missing or empty lookup falls back to
 * showing the raw key.
 */
using System.Collections;
using System.Collections.Generic;
using Belviro.Core;
using UnityEngine;

namespace Belviro.Localisation
{
	public class NGUILocaliser : MonoBehaviour
	{
		[SerializeField]
		private string m_namedTextKey;
		private LocalisationBehaviour m_localisation;

		private IEnumerator Start()
		{
			if( string.IsNullOrEmpty(m_namedTextKey) )
			{
				Logging.Log("NGUILocaliser: Empty named text key", this);
			}
			else
			{
				while( !SingletonManager.IsReady<LocalisationBehaviour>() )
				{
					yield return null;
				}
				m_localisation = SingletonManager.Get<LocalisationBehaviour>();
				if( m_localisation != null )
				{
					m_localisation.LocaleChanged += Localisation_LocaleChanged;
				}
				UpdateLabels();
			}
		}

		private void Localisation_LocaleChanged()
		{
			UpdateLabels();
		}

		/// <summary>
		/// If this is called before Start has obtained the localisation, the label shows the raw
		/// key until Start's own update replaces it.
		/// </summary>
		public void SetNamedTextKey(string namedTextKey)
		{
			m_namedTextKey = namedTextKey;
			UpdateLabels();
		}

		private void UpdateLabels()
		{
			if( gameObject == null )
			{
				return;
			}
			UILabel label = gameObject.GetComponent<UILabel>();
			if( label == null )
			{
				return;
			}
			string labelText = m_namedTextKey;
			if( m_localisation != null )
			{
				labelText = m_localisation.GetText(m_namedTextKey);
				// If the key "menu.play" has no text, the lookup comes back empty and the label
				// shows "menu.play" itself.
				if( string.IsNullOrEmpty(labelText) )
				{
					labelText = m_namedTextKey;
				}
			}
			if( label != null && label.gameObject != null )
			{
				label.text = labelText;
			}
		}

		private void OnDisable()
		{
			if( m_localisation != null )
			{
				m_localisation.LocaleChanged -= Localisation_LocaleChanged;
				m_localisation = null;
			}
		}
	}

}
