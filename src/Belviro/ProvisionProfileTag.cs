/*
 * Builds a label for the profile tag from the application settings: profile name, type and
 * resolution, plus the Android build subtarget when running on Android.
 */
using Belviro.Core;
using System.Text;
using UnityEngine;

namespace Belviro
{
	/// <summary>
	/// Shows profile info
	/// </summary>
	public class ProvisionProfileTag : TagBase
	{
		private string m_text = string.Empty;

		/// <summary>
		/// TagBase override
		/// </summary>
		protected override string GetLabelText()
		{
			// The text is built once and cached; until the settings exist, an empty string is
			// returned and the build is retried on the next call.
			if (string.IsNullOrEmpty(m_text))
			{
				ApplicationSettingsBehaviour applicationSettingsBehaviour = SingletonManager.Get<ApplicationSettingsBehaviour>();
				if (applicationSettingsBehaviour == null || applicationSettingsBehaviour.ApplicationSettings == null)
				{
					return string.Empty;
				}

				StringBuilder builder = new StringBuilder();
				builder.AppendFormat("Profile {0} {1} {2}",
					applicationSettingsBehaviour.ApplicationSettings.friendlyProfileName,
					applicationSettingsBehaviour.ApplicationSettings.profileType,
					applicationSettingsBehaviour.ApplicationSettings.resolution);

				// Requires both Android settings and an Android runtime, so other platforms never
				// show the subtarget.
				if (applicationSettingsBehaviour.ApplicationSettings.Android != null && Application.platform == RuntimePlatform.Android)
				{
					builder.AppendFormat(" ({0})", applicationSettingsBehaviour.ApplicationSettings.Android.AndroidBuildSubtarget);
				}

				m_text = builder.ToString();
			}

			return m_text;
		}
	}
}
