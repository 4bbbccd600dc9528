/*
 * Shows the mail button's badge with the pending request count and, after two seconds, plays a
 * wiggle animation; a count of zero or less hides the badge instead.
 */
namespace HSecrets
{

using System.Collections;
using UnityEngine;

	public class ShowSocialRequestsButton : MonoBehaviour
	{
		[SerializeField]
		private UILabel m_badgeLabel = null;

		[SerializeField]
		private GameObject m_badgeObject = null;

		public void Initialise(int numberOfRequests)
		{
			if (numberOfRequests > 0)
			{
				if (null != m_badgeObject)
				{
					m_badgeObject.SetActive(true);
				}

				if (null != m_badgeLabel)
				{
	                m_badgeLabel.text = numberOfRequests.ToString();
				}

				// Each positive call starts another wiggle.
				StartCoroutine(WiggleABitCoroutine());
			}
			else if (null != m_badgeObject)
			{
				m_badgeObject.SetActive(false);
			}
		}

		private IEnumerator WiggleABitCoroutine()
		{
			yield return new WaitForSeconds(2);

			animation.Play("GUI_MailLetterWiggle");
		}
	}
}
