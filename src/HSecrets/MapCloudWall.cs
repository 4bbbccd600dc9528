namespace HSecrets
{
	using System;
	using System.Collections;
	using UnityEngine;

	/// <summary>
	/// Simple script to position a cloud wall when travelling to a new locations
	/// </summary>
	public class MapCloudWall : MonoBehaviour
	{
		/// <summary>
		/// Each wall's x is InitialPositionX plus the country's Offset; y and z keep whatever the
		/// wall already has.
		/// </summary>
		[Serializable]
		private class CloudWall
		{
			public GameObject Root;
			public float InitialPositionX;
		}

		[Serializable]
		private class CountryOffset
		{
			/// <summary>
			/// Added to every wall's InitialPositionX, so one country moves all walls by the same
			/// amount.
			/// </summary>
			public float Offset;
			/// <summary>
			/// Compared with == against the country identifier; the first entry that matches wins.
			/// </summary>
			public string Identifier = string.Empty;
		}

		// the cloud walls to position
		[SerializeField]
		private CloudWall[] m_cloudsWalls;
		// how much to offset the walls per country, to reduce the moving distance between them
		[SerializeField]
		private CountryOffset[] m_countryOffsets;

		/// <summary>
		/// Initializes the cloud walls to the specified location
		/// </summary>
		/// <param name="countryIdentifier"> Country identifier </param>
		public void MoveWallImmediate(string countryIdentifier)
		{
			CountryOffset offset = FindCountryOffset(countryIdentifier);
			// An unknown country leaves the walls where they are, with no error.
			if (offset != null)
			{
				foreach (CloudWall cloudWall in m_cloudsWalls)
				{
					Vector3 position = cloudWall.Root.transform.localPosition;
					position.x = cloudWall.InitialPositionX + offset.Offset;
					cloudWall.Root.transform.localPosition = position;
				}
			}
		}

		/// <summary>
		/// Initiates a wall movement to the specified location
		/// </summary>
		/// <param name="countryIdentifier"> Country identifier </param>
		public void MoveWallOverTime(string countryIdentifier)
		{
			StartCoroutine(MoveWallSequence(countryIdentifier));
		}

		/// <summary>
		/// Sequence to position the cloud walls
		/// </summary>
		/// <param name="countryIdentifier"> Country identifier </param>
		private IEnumerator MoveWallSequence(string countryIdentifier)
		{
			// Unlike MoveWallImmediate there is no null check here, so an unknown country makes
			// the loop throw at the first wall.
			CountryOffset countryOffset = FindCountryOffset(countryIdentifier);

			// constants
			const float WAIT_TIME = 0.5f;
			// Walls start 0.5 s apart and each takes 3 s, so with 3 walls the last one arrives 4 s
			// after the call.
			const float MOVE_TIME = 3f;

			// for each wall
			foreach (CloudWall cloudWall in m_cloudsWalls)
			{
				// set the target positions
				Vector3 position = cloudWall.Root.transform.localPosition;
				position.x = cloudWall.InitialPositionX + countryOffset.Offset;

				// start a time to move it to the destination location
				iTween.MoveTo(cloudWall.Root, iTween.Hash("position", position, "time", MOVE_TIME, "islocal", true));

				// this delay the wall movements
				yield return new WaitForSeconds(WAIT_TIME);
			}
		}

		/// <summary>
		/// Finds the country identifier
		/// </summary>
		/// <param name="countryIdentifier"> Country identifier to search </param>
		/// <returns> Found country identifier, null if not found </returns>
		private CountryOffset FindCountryOffset(string countryIdentifier)
		{
			foreach (CountryOffset offset in m_countryOffsets)
			{
				if (offset.Identifier == countryIdentifier)
				{
					return offset;
				}
			}

			// Also reached when the identifier is null and no entry holds null.
			return null;
		}

		/// <summary>
		/// Gets the map wall middle position
		/// </summary>
		public Vector3 GetPosition()
		{
			Vector3 middlePosition = Vector3.zero;
			foreach (CloudWall cloudWall in this.m_cloudsWalls)
			{
				// World positions are averaged, so walls still tweening give a point part-way
				// along the move.
				middlePosition += cloudWall.Root.transform.position;
			}

			float wallCount = Convert.ToSingle(this.m_cloudsWalls.Length);
			// With no walls this divides Vector3.zero by 0, giving NaN components.
			return middlePosition / wallCount;
		}
	}
}
