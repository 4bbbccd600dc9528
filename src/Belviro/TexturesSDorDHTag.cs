using UnityEngine;
using Belviro.Core;

namespace Belviro
{
	/// <summary>
	/// Shows whether HD or SD atlases are in use
	/// </summary>
	public class TexturesSDorDHTag : TagBase
	{
		/// <summary>
		/// TagBase override
		/// </summary>
		protected override string GetLabelText()
		{
			// Without this check, Get could return a manager that is not yet initialised and
			// report the wrong quality.
			if (!SingletonManager.IsReady<AtlasManager>())
			{
				return string.Empty;
			}
			bool isHDTextures = SingletonManager.Get<AtlasManager>().IsUsingHDTextures;
			return string.Format("Atlas size: {0}", (isHDTextures ? "HD" : "SD"));
		}
	}
}
