// Stand-in for the Unity engine (UnityEngine): the immediate-mode GUI (GUI, GUILayout, GUIStyle,
// GUIStyleState, GUISkin, GUILayoutOption, FontStyle, TextAnchor). Nothing is drawn and nobody
// clicks: buttons answer false, toggles hand back the value they were given, and the GUI colours
// and skin keep what is set.
namespace UnityEngine
{
	public enum FontStyle
	{
		Normal,
		Bold,
		Italic
	}

	public enum TextAnchor
	{
		UpperLeft
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; }

		public GUIStyleState()
		{
			textColor = Color.black;
		}
	}

	public class GUIStyle
	{
		private GUIStyleState m_normal = new GUIStyleState();

		public GUIStyle()
		{
			name = string.Empty;
			alignment = TextAnchor.UpperLeft;
		}

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			m_normal = new GUIStyleState();
			m_normal.textColor = other.normal.textColor;
		}

		public string name { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }

		public GUIStyleState normal
		{
			get { return m_normal; }
			set { m_normal = value; }
		}
	}

	public class GUISkin : ScriptableObject
	{
		private GUIStyle m_button = NamedStyle("button");
		private GUIStyle m_label = NamedStyle("label");

		public GUIStyle button { get { return m_button; } set { m_button = value; } }
		public GUIStyle label { get { return m_label; } set { m_label = value; } }

		private static GUIStyle NamedStyle(string name)
		{
			GUIStyle style = new GUIStyle();
			style.name = name;
			return style;
		}
	}

	/// <summary>A layout hint (a width, a height, ...); not applied.</summary>
	public sealed class GUILayoutOption
	{
	}

	public static class GUI
	{
		private static GUISkin s_skin;

		public static Color contentColor { get; set; } = Color.white;

		public static GUISkin skin
		{
			get
			{
				if (s_skin == null)
				{
					s_skin = ScriptableObject.CreateInstance<GUISkin>();
				}
				return s_skin;
			}
			set
			{
				s_skin = value;
			}
		}

		public static void Label(Rect position, string text)
		{
		}

		public static void Box(Rect position, string text)
		{
		}
	}

	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect)
		{
		}

		public static void EndArea()
		{
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
		}

		public static void EndHorizontal()
		{
		}

		public static void BeginVertical(params GUILayoutOption[] options)
		{
		}

		public static void EndVertical()
		{
		}

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
		{
		}

		/// <summary>Nobody clicks here: false.</summary>
		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return false;
		}

		/// <summary>Nobody clicks here: false.</summary>
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return false;
		}

		/// <summary>Nobody clicks here: the value is unchanged.</summary>
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			return value;
		}

		public static void Space(float pixels)
		{
		}

		public static void FlexibleSpace()
		{
		}

		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption();
		}

		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption();
		}

		public static GUILayoutOption ExpandWidth(bool expand)
		{
			return new GUILayoutOption();
		}
	}
}
