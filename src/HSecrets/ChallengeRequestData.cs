/*
 * Serializable holder of five integer fields that a social request carries as its challenge data.
 */
namespace HSecrets
{

using Belviro;
using Belviro.Core;
using Belviro.Data;
using Belviro.Social.Data;
using UnityEngine;

	[System.Serializable]
	public class ChallengeRequestData
	{
		public int Id;
		public int A;
		public int B;
		public int M;
		public int L;

		public ChallengeRequestData() {	}
	}
}
