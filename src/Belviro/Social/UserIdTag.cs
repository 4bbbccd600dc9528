/*
 * Produces a label reading "UserId: " followed by the social user id once SocialManager exists and
 * reports ready, and an empty label otherwise.
 */
using System;

using UnityEngine;
using Belviro.Core;

namespace Belviro.Social
{
	public class UserIdTag : TagBase
	{
		protected override string GetLabelText()
		{
			if (SingletonManager.Get<SocialManager>() != null && SingletonManager.Get<SocialManager>().IsReady)
			{
				return "UserId: " + SingletonManager.Get<SocialManager>().UserId;
			}
			return String.Empty;
		}
	}
}
