/*
 * Marks an achievement complete once the save game's lifetime count of earned clue pieces reaches
 * a configured threshold. Check runs as a coroutine: it rejects a non-positive threshold, unhides
 * the achievement, waits until the save game is ready, then calls CheckCluePieces, which sets
 * Progress to either 0 or 1.
 */
using UnityEngine;
using System.Collections;

using Belviro.Core;

using Belviro;

namespace HSecrets.Achievements
{
	public class CluePieceAchievement : Belviro.Achievement
	{
		[SerializeField] protected int m_numberOfCluePiecesNeeded = 0;
		
		public override IEnumerator Check()
		{
			Logging.Log("CluePieceAchievement: Check " + gameObject.name + " (" + AchievementId + ")");

			// A zero or negative threshold marks the achievement invalid, which skips both the
			// wait and the progress check below.
			if (m_numberOfCluePiecesNeeded <= 0)
			{
				IsValid = false;
				Logging.LogError("CluePieceAchievement: m_numberOfCluePiecesNeeded <= 0 for " + AchievementId);
			}

			if (IsValid)
			{
				IsHidden = false;

				while (!SingletonManager.Get<SaveGameBehaviour>().IsReady)
				{
					yield return null;
				}
				
				CheckCluePieces();
			}
			else
			{
				Logging.LogError("CluePieceAchievement: Check clue pieces " + AchievementId + " not valid");
			}

			yield return null;
		}

		public void CheckCluePieces()
		{
			if (!IsValid)
			{
				return;
			}

			SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
			if (saveGame == null)
			{
				return;
			}

			float newProgress = 0.0f;

			// Progress is all-or-nothing: with a threshold of 10, 9 pieces give 0 and 10 or more
			// give 1.
			if (m_numberOfCluePiecesNeeded > 0 && saveGame.LifetimeCluePiecesEarned >= m_numberOfCluePiecesNeeded)
			{
				newProgress = 1.0f;
			}

			Progress = newProgress;

			if (newProgress > 0.0f)
			{
				Logging.Log("CluePieceAchievement: Check clue pieces " + AchievementId + ", achieved " + Progress + " progress");
			}	
		}
	}
}
