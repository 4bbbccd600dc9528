/*
 * Describes one message box by its prefab and hands show and hide requests to the
 * MessageBoxManager singleton, which instantiates MessageBoxPrefab and stacks the open boxes.
 */
using UnityEngine;
using Belviro.Localisation;

namespace HSecrets
{
	public class GameMessageBox : MonoBehaviour
	{
		[ SerializeField ]
		private GameObject m_messageBoxPrefab;

		[ SerializeField ]
		private NamedTextReference m_title;

		[ SerializeField ]
		private NamedTextReference m_message;

		public GameObject MessageBoxPrefab
		{
			get
			{
				return m_messageBoxPrefab;
			}
		}

		public void Show()
		{
			MessageBoxManager messageBoxManager = Belviro.Core.SingletonManager.Get<MessageBoxManager>();
			// The manager ignores this if the box already has an instance.
			messageBoxManager.Show( this );
		}

		public void Hide()
		{
			MessageBoxManager messageBoxManager = Belviro.Core.SingletonManager.Get<MessageBoxManager>();
			messageBoxManager.Hide( this );
		}
	}
}
