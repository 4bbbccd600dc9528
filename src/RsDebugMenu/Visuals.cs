using UnityEngine;

namespace RsDebugMenu
{
    /// <summary>
    /// The text styles of the debug menu, made from the current GUI skin's label style the first
    /// time each is asked for (GUI.skin can only be read while drawing).
    /// </summary>
    public static class Visuals
    {
        private static GUIStyle Header;
        private static GUIStyle Column;
        private static GUIStyle Normal;

        /// <summary>
        /// Section and block titles, in bold.
        /// </summary>
        public static GUIStyle Style_Header
        {
            get
            {
                if (Header == null)
                {
                    Header = new GUIStyle(GUI.skin.label);
                    Header.fontStyle = FontStyle.Bold;
                }
                return Header;
            }
        }

        /// <summary>
        /// The name column in front of a value, in italics.
        /// </summary>
        public static GUIStyle Style_Column
        {
            get
            {
                if (Column == null)
                {
                    Column = new GUIStyle(GUI.skin.label);
                    Column.fontStyle = FontStyle.Italic;
                }
                return Column;
            }
        }

        /// <summary>
        /// Plain text and values.
        /// </summary>
        public static GUIStyle Style_Normal
        {
            get
            {
                if (Normal == null)
                {
                    Normal = new GUIStyle(GUI.skin.label);
                }
                return Normal;
            }
        }
    }
}
