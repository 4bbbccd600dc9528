using UnityEngine;

namespace RsDebugMenu
{
	/// <summary>
	/// The text styles of the debug menu, made from the current GUI skin's label style the first
	/// time each is asked for (GUI.skin can only be read while drawing).
	/// </summary>
	public static class Visuals
	{
		private static GUIStyle s_header;
		private static GUIStyle s_column;
		private static GUIStyle s_normal;

		/// <summary>
		/// Section and block titles, in bold.
		/// </summary>
		public static GUIStyle Style_Header
		{
			get
			{
				if (s_header == null)
				{
					s_header = new GUIStyle(GUI.skin.label);
					s_header.fontStyle = FontStyle.Bold;
				}
				return s_header;
			}
		}

		/// <summary>
		/// The name column in front of a value, in italics.
		/// </summary>
		public static GUIStyle Style_Column
		{
			get
			{
				if (s_column == null)
				{
					s_column = new GUIStyle(GUI.skin.label);
					s_column.fontStyle = FontStyle.Italic;
				}
				return s_column;
			}
		}

		/// <summary>
		/// Plain text and values.
		/// </summary>
		public static GUIStyle Style_Normal
		{
			get
			{
				if (s_normal == null)
				{
					s_normal = new GUIStyle(GUI.skin.label);
				}
				return s_normal;
			}
		}
	}
}
