/*
 * Waits for the localisation and font singletons to become ready, then subscribes to locale
 * changes so that its label update runs once at start and again on every change. The update
 * returns early when the object, the attached UILabel or its bitmap font is missing.
 */
using System.Collections;
using System.Collections.Generic;
using Belviro.Core;
using UnityEngine;

namespace Belviro.Localisation
{
	public class LocalisedFontScale : MonoBehaviour
	{
		private LocalisationBehaviour m_localisation;
		private UILabel m_label;

		/// <summary>
		/// Start runs as a coroutine that polls once per frame, and it waits on both singletons
		/// before fetching the localisation one.
		/// </summary>
		private IEnumerator Start()
		{
			m_label = GetComponent<UILabel>();
			while( !SingletonManager.IsReady<LocalisationBehaviour>() )
			{
				yield return null;
			}
			while( !SingletonManager.IsReady<FontManager>() )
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

		private void Localisation_LocaleChanged()
		{
			UpdateLabels();
		}

		// This should only be called when we need to change the label after the locale has changed, or when the labels are first created.
		private void UpdateLabels()
		{
			if( gameObject == null )
			{
				return;
			}
			if( m_label == null || m_label.gameObject == null )
			{
				return;
			}
			if( m_label.bitmapFont == null )
			{
				return;
			}
		}

		private bool IsWithinEpsilon(float actualValue, float expectedValue)
		{
			return Mathf.Abs(actualValue-expectedValue)<float.Epsilon;
		}

		private void OnDisable()
		{
			// Clearing the reference after unsubscribing means a second disable finds it null and
			// does not unsubscribe again.
			if( m_localisation != null )
			{
				m_localisation.LocaleChanged -= Localisation_LocaleChanged;
				m_localisation = null;
			}
		}
	}
}
