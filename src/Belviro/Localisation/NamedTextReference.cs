/*
 * Serializable wrapper for a named-text key; NamedText looks the key up through the localisation
 * singleton on every read and returns "<unset>" when no singleton is available.
 */
using System;
using Belviro;
using Belviro.Core;
using UnityEngine;

namespace Belviro.Localisation
{
	[Serializable]
	public class NamedTextReference
	{
		[SerializeField]
		private string m_namedTextKey;

		public string Key
		{
			get { return m_namedTextKey; }
			set { m_namedTextKey = value; }
		}

		public string NamedText
		{
			get
			{
				LocalisationBehaviour localisation = SingletonManager.Get<LocalisationBehaviour>();
				if( localisation != null )
				{
					return localisation.GetText(m_namedTextKey);
				}
				return "<unset>";
			}
		}
	}
}
