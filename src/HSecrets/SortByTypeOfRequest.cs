/*
 * Orders social requests by rank: friend challenge requests and responses rank 2, character
 * challenge requests rank 1 and all other types rank 0, with higher ranks placed first. For
 * example, a friend challenge compared with a character challenge gives -1, so the friend
 * challenge sorts ahead.
 */
using System.Collections.Generic;
using Belviro.Social.Data;

namespace HSecrets
{
    /// <summary>
    /// Sorts social requests by their type, with Challenge Requests first.
    /// </summary>
    public class SortByTypeOfRequest : IComparer<SocialRequest>
	{
		public int Compare (SocialRequest x, SocialRequest y) 
		{
			// A null on either side, or two requests of the same type, compare as equal, so the
			// order among equal requests is left to the sorting algorithm.
			if (x == null || y == null)
			{
				return 0;
			}
			
			if (x.SocialRequestType == y.SocialRequestType)
			{
				return 0;
			}
			
			int xQuantity = 0;
			switch (x.SocialRequestType)
			{
                case SocialRequestType.FriendChallengeRequest:
                case SocialRequestType.FriendChallengeResponse:
                    xQuantity = 2;
					break;
                case SocialRequestType.CharacterChallengeRequest:
                    xQuantity = 1;
					break;
				default:
					xQuantity = 0;
					break;
			}

			int yQuantity = 0;
			switch (y.SocialRequestType)
			{
                case SocialRequestType.FriendChallengeRequest:
                case SocialRequestType.FriendChallengeResponse:
					yQuantity = 2;
					break;
                case SocialRequestType.CharacterChallengeRequest:
					yQuantity = 1;
					break;
				default:
					yQuantity = 0;
					break;
			}
            							
			
            if (xQuantity > yQuantity)
                return -1;
            
            if (xQuantity < yQuantity)
                return 1;
            
            return 0;
		}
	}
}
