using System;
using System.Collections.Generic;
using UnityEngine;

namespace RsDebugMenu
{
    /// <summary>
    /// Building blocks for the panels that subscribers draw in the debug menu. Call them only while
    /// the menu is drawing (from a DebugMenuSubscribers handler).
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Width of the name column of ShowProperty and State; Value lines up with their values.
        /// </summary>
        private const float ColumnWidth = 200.0f;

        private const float SpaceHeight = 10.0f;

        /// <summary>
        /// Open or closed, per section title, for the whole run.
        /// </summary>
        private static readonly Dictionary<string, bool> OpenSections = new Dictionary<string, bool>();

        /// <summary>
        /// Groups one subscriber's panel: "using (new Helpers.SectionBlock()) { ... }".
        /// </summary>
        public class SectionBlock : IDisposable
        {
            public SectionBlock()
            {
                GUILayout.BeginVertical();
            }

            public void Dispose()
            {
                GUILayout.EndVertical();
            }
        }

        /// <summary>
        /// Draws the section's title as a toggle and says whether the section is open. Sections
        /// start closed.
        /// </summary>
        public static bool SectionOpened(string title)
        {
            bool isOpen;
            OpenSections.TryGetValue(title, out isOpen);

            isOpen = GUILayout.Toggle(isOpen, title);
            OpenSections[title] = isOpen;

            return isOpen;
        }

        public static void Header(string text)
        {
            GUILayout.Label(text, Visuals.Style_Header, GUILayout.ExpandWidth(true));
        }

        public static void Label(string text)
        {
            GUILayout.Label(text, Visuals.Style_Normal, GUILayout.ExpandWidth(true));
        }

        /// <summary>
        /// A line of text set in the value column.
        /// </summary>
        public static void Value(string text)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(ColumnWidth);
            GUILayout.Label(text, Visuals.Style_Normal, GUILayout.ExpandWidth(true));
            GUILayout.EndHorizontal();
        }

        public static void ShowProperty(string name, string value)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(name, Visuals.Style_Column, GUILayout.Width(ColumnWidth));
            GUILayout.Label(value, Visuals.Style_Normal, GUILayout.ExpandWidth(true));
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Shows a flag as a property, with trueText or falseText as its value.
        /// </summary>
        public static void State(bool state, string name, string trueText, string falseText)
        {
            ShowProperty(name, state ? trueText : falseText);
        }

        public static void Space()
        {
            GUILayout.Space(SpaceHeight);
        }

        /// <summary>
        /// True in the frame the button is pressed.
        /// </summary>
        public static bool Button(string text, float width)
        {
            return GUILayout.Button(text, GUILayout.Width(width));
        }
    }
}
