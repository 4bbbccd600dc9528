/*
 * Shows the waiting time before the next border point challenge, the skip cost, and one lock per
 * challenge. SetupLocks marks the first completed challenges with a stamp and leaves the rest
 * locked. Close and complete-now presses go to the map mediator's close and button 01 handlers.
 */
using HSecrets.Shop;
using Belviro;
using System;
using UnityEngine;

namespace HSecrets
{
	public class MapBorderPointChallengeTimerPopup : MonoBehaviour
	{
		#region Serialized Data

		[SerializeField]
		private UILabel m_challengeTimerLabel;

		[SerializeField]
		private UILabel m_skipAmountLabel;

		[SerializeField]
		private ChallengeLock[] m_challengeLocks;

		#endregion // Serialized Data

		#region Fields

		private MapMediator m_mediator;

		#endregion // Fields

		#region Public Methods

		public void Initialise(MapMediator mediator)
		{
			m_mediator = mediator;
		}

		public void SetChallengeTimerText(string text)
		{
			m_challengeTimerLabel.text = text;
		}

		public void SetSkipAmountText(string text)
		{
			m_skipAmountLabel.text = text;
		}

		public void OnCloseButtonClicked()
		{
			m_mediator.OnPopupCloseButtonClicked();
		}

		public void OnCompleteNowButtonClicked()
		{
			m_mediator.OnPopupButton01Clicked();
		}

		/// <summary>
		/// Expects exactly three challenges, with fewer completed than the total. m_challengeLocks
		/// needs at least totalNumberOfChallenges entries. With 3 in total and 1 completed, index 0
		/// gets a stamp and indexes 1 and 2 stay locked.
		/// </summary>
		public void SetupLocks(int totalNumberOfChallenges, int numberOfCompletedChallenges)
		{
			DebugUtils.Assert(totalNumberOfChallenges == 3, "Expecting the number of border point challenges to be 3");
			DebugUtils.Assert(numberOfCompletedChallenges < totalNumberOfChallenges, "Expecting the number of border point completed challenges to be less than the total number of challenges");

			for (int i = 0; i < totalNumberOfChallenges; ++i)
			{
				bool challengeIsComplete = i < numberOfCompletedChallenges;
				SetupLock(i, challengeIsComplete);
			}
		}

		#endregion // Public Methods

		#region Private Methods

		/// <summary>
		/// The lock and the stamp are always set to opposite states, so each slot shows exactly one
		/// of them.
		/// </summary>
		private void SetupLock(int index, bool challengeIsComplete)
		{
			if (challengeIsComplete)
			{
				m_challengeLocks[index].LockRoot.SetActive(false);
				m_challengeLocks[index].StampFull.gameObject.SetActive(true);
			}
			else
			{
				m_challengeLocks[index].LockRoot.SetActive(true);
				m_challengeLocks[index].StampFull.gameObject.SetActive(false);
			}
		}

		#endregion // Private Methods

		#region Classes - ChallengeLock

		/// <summary>
		/// Inspector pair for one challenge slot: the lock object is shown while the challenge is
		/// incomplete, and the stamp is shown once it is completed.
		/// </summary>
		[Serializable]
		public class ChallengeLock
		{
			public GameObject LockRoot;
			public UISprite StampFull;
		}

		#endregion // Classes - ChallengeLock
	}
}
