using UnityEngine;

namespace Belviro
{
	/// <summary>
	/// Base class for output tags displayed in a build info tag
	/// </summary>
	public class TagBase : MonoBehaviour
	{
		[SerializeField]
		private Rect m_labelPosition;

		[SerializeField]
		private Color m_backColor = Color.black;

		[SerializeField]
		private Color m_foreColor = Color.white;

		/// <summary>
		/// An empty string still draws, but it draws nothing visible.
		/// </summary>
		protected virtual string GetLabelText()
		{
			return string.Empty;
		}

		protected virtual Color ContentColor { get { return m_foreColor; } }
		protected virtual Color BackColor { get { return m_backColor; } }

		private void OnGUI()
		{
			/*
			 * DEV-24239 - IMGUI - Set font sizes using styles
			 * Unity's IMGUI is an absolute position-based system scaled off the screen size.
			 * This tag on old, large screened iPads was unintelligible when using a normal-sized font.
			 * We therefore increased the bottom info tag font size and scaled up this tag background
			 * so they matched. 
			 * The positions, colours and sizes in this class are set up to match the scene file.
			 * It is standard practice not to set styles in the inspector. However, since this class
			 * is only used for the two info tags, we'll set them in the scene file for ease of
			 * resetting by leaders and designers.
			 */
			Color backupColor = GUI.contentColor;

			// Store GUI content to save accessing Unity stuff 4 times
			string text = GetLabelText();
			// Rect is a struct, so every offset is applied to a fresh copy and m_labelPosition is
			// never changed.
			Rect labelPosition = m_labelPosition;

			// Draw 4-way shadow
			GUI.contentColor = BackColor;

			labelPosition.x -= 1;
			GUI.Label(labelPosition, text);

			labelPosition = m_labelPosition;
			labelPosition.y -= 1;
			GUI.Label(labelPosition, text);

			labelPosition = m_labelPosition;
			labelPosition.x += 1;
			GUI.Label(labelPosition, text);

			labelPosition = m_labelPosition;
			labelPosition.y += 1;
			GUI.Label(labelPosition, text);


			// Draw label
			GUI.contentColor = ContentColor;

			labelPosition = m_labelPosition;
			GUI.Label(labelPosition, text);

			// Restores the shared GUI colour so that later OnGUI drawers are not tinted.
			GUI.contentColor = backupColor;
		}
	}
}
