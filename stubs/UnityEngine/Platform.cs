// Stand-in for the Unity engine (UnityEngine): platform, device and input APIs (RuntimePlatform,
// Input, KeyCode, Screen, SystemInfo, Profiler, AudioSettings, AndroidJavaClass/AndroidJavaObject).
// There is no input device, no screen and no Java VM: input answers "nothing pressed" unless a
// stand-in-only setter says otherwise, the screen has fixed settable defaults, and Java calls log
// and return the default value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum KeyCode
	{
		Escape = 27
	}

	public static class Input
	{
		private static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();

		/// <summary>True only while a stand-in-only call to SetKeyDown has marked the key.</summary>
		public static bool GetKeyDown(KeyCode key)
		{
			return s_keysDown.Contains(key);
		}

		/// <summary>The pointer position in pixels: (0, 0, 0) here.</summary>
		public static Vector3 mousePosition
		{
			get { return Vector3.zero; }
		}

		/// <summary>No pointer button is held here.</summary>
		public static bool GetMouseButton(int button)
		{
			return false;
		}

		/// <summary>No axis (mouse wheel, stick) moves here.</summary>
		public static float GetAxis(string axisName)
		{
			return 0f;
		}

		/// <summary>No touch screen here.</summary>
		public static int touchCount
		{
			get { return 0; }
		}

		/// <summary>
		/// Stand-in only: marks a key as pressed this frame (down = true) or clears it again. It
		/// stays marked until cleared.
		/// </summary>
		public static void SetKeyDown(KeyCode key, bool down)
		{
			if (down)
			{
				s_keysDown.Add(key);
			}
			else
			{
				s_keysDown.Remove(key);
			}
		}
	}

	/// <summary>
	/// A fixed 1024 x 768 screen at 132 dpi; every value can be set for a run or test.
	/// </summary>
	public static class Screen
	{
		private static int s_width = 1024;
		private static int s_height = 768;
		private static float s_dpi = 132f;

		public static int width
		{
			get { return s_width; }
			set { s_width = value; }
		}

		public static int height
		{
			get { return s_height; }
			set { s_height = value; }
		}

		public static float dpi
		{
			get { return s_dpi; }
			set { s_dpi = value; }
		}

		/// <summary>No screen sleeps here.</summary>
		public static int sleepTimeout
		{
			set { }
		}
	}

	public static class SystemInfo
	{
		private static string s_deviceUniqueIdentifier;

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static string deviceModel
		{
			get { return "PC"; }
		}

		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}

		/// <summary>No graphics device is opened: the engine's name for that case.</summary>
		public static string graphicsDeviceName
		{
			get { return "Null Device"; }
		}

		/// <summary>Megabytes of memory the process may use.</summary>
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024L * 1024L)); }
		}

		/// <summary>
		/// Stable for a machine: a hex SHA-1 of the machine id (or of the machine name where there
		/// is none).
		/// </summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_deviceUniqueIdentifier == null)
				{
					string source = null;
					try
					{
						if (File.Exists("/etc/machine-id"))
						{
							source = File.ReadAllText("/etc/machine-id").Trim();
						}
					}
					catch (IOException)
					{
						source = null;
					}
					catch (UnauthorizedAccessException)
					{
						source = null;
					}
					if (string.IsNullOrEmpty(source))
					{
						source = Environment.MachineName;
					}

					byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(source));
					StringBuilder builder = new StringBuilder(hash.Length * 2);
					foreach (byte b in hash)
					{
						builder.Append(b.ToString("x2"));
					}
					s_deviceUniqueIdentifier = builder.ToString();
				}
				return s_deviceUniqueIdentifier;
			}
		}
	}

	public static class Profiler
	{
		/// <summary>
		/// An estimate of the memory an object holds: 4 bytes a pixel for textures, the data length
		/// for text assets, 0 for everything else.
		/// </summary>
		public static int GetRuntimeMemorySize(Object o)
		{
			Texture texture = o as Texture;
			if (texture != null)
			{
				return texture.width * texture.height * 4;
			}
			TextAsset textAsset = o as TextAsset;
			if (textAsset != null)
			{
				return textAsset.bytes.Length;
			}
			return 0;
		}
	}

	public static class AudioSettings
	{
		/// <summary>The audio clock in seconds; it follows the engine's real time.</summary>
		public static double dspTime
		{
			get { return Time.realtimeSinceStartup; }
		}
	}

	/// <summary>
	/// A Java object. There is no Java VM here: every call is logged and answers the default value.
	/// </summary>
	public class AndroidJavaObject : IDisposable
	{
		private readonly string m_className;

		protected AndroidJavaObject(string className, bool isClass)
		{
			m_className = className;
			Debug.Log("AndroidJavaClass: no Java VM; cannot find " + className);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			LogCall("CallStatic", methodName);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			LogCall("CallStatic", methodName);
			return default(ReturnType);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			LogCall("GetStatic", fieldName);
			return default(FieldType);
		}

		public void Dispose()
		{
		}

		private void LogCall(string kind, string name)
		{
			Debug.Log("AndroidJavaObject: no Java VM; " + kind + " " + m_className + "." + name + " returns the default value");
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
			: base(className, true)
		{
		}
	}
}
