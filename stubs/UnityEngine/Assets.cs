// Stand-in for the Unity engine (UnityEngine): asset types (Texture, Texture2D, AudioClip,
// Material, Mesh, Shader, TextAsset). Nothing is drawn or played; each keeps its state (sizes,
// image bytes, material properties, text) so a run can be read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		private int m_width;
		private int m_height;

		public virtual int width
		{
			get { return m_width; }
			set { m_width = value; }
		}

		public virtual int height
		{
			get { return m_height; }
			set { m_height = value; }
		}
	}

	/// <summary>
	/// A texture that keeps the image data it was given. LoadImage keeps the PNG or JPEG bytes and
	/// reads the size from their header; EncodeToPNG gives back loaded PNG bytes, or encodes a
	/// blank (transparent) image of the texture's size.
	/// </summary>
	public class Texture2D : Texture
	{
		private byte[] m_imageBytes;
		private bool m_imageIsPng;

		public Texture2D(int width, int height)
		{
			base.width = width;
			base.height = height;
		}

		public bool LoadImage(byte[] data)
		{
			int imageWidth;
			int imageHeight;
			bool isPng;
			if (data == null || !TryReadImageSize(data, out imageWidth, out imageHeight, out isPng))
			{
				return false;
			}
			m_imageBytes = (byte[])data.Clone();
			m_imageIsPng = isPng;
			base.width = imageWidth;
			base.height = imageHeight;
			return true;
		}

		public byte[] EncodeToPNG()
		{
			if (m_imageBytes != null && m_imageIsPng)
			{
				return (byte[])m_imageBytes.Clone();
			}
			return EncodeBlankPng(width, height);
		}

		/// <summary>
		/// Reads the screen into the texture. Nothing is drawn here, so the texture's image stays
		/// as it was (blank for a new texture).
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		/// <summary>
		/// Uploads pixel changes; there is nothing to upload to.
		/// </summary>
		public void Apply()
		{
		}

		private static bool TryReadImageSize(byte[] data, out int imageWidth, out int imageHeight, out bool isPng)
		{
			imageWidth = 0;
			imageHeight = 0;
			isPng = false;

			// PNG: 8-byte signature, then the IHDR chunk with big-endian width and height.
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
			{
				imageWidth = ReadBigEndianInt(data, 16);
				imageHeight = ReadBigEndianInt(data, 20);
				isPng = true;
				return imageWidth > 0 && imageHeight > 0;
			}

			// JPEG: walk the segments to the first start-of-frame marker.
			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				int offset = 2;
				while (offset + 9 < data.Length)
				{
					if (data[offset] != 0xFF)
					{
						return false;
					}
					byte marker = data[offset + 1];
					int segmentLength = (data[offset + 2] << 8) | data[offset + 3];
					bool isStartOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
					if (isStartOfFrame)
					{
						imageHeight = (data[offset + 5] << 8) | data[offset + 6];
						imageWidth = (data[offset + 7] << 8) | data[offset + 8];
						return imageWidth > 0 && imageHeight > 0;
					}
					offset += 2 + segmentLength;
				}
			}
			return false;
		}

		private static int ReadBigEndianInt(byte[] data, int offset)
		{
			return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
		}

		private static byte[] EncodeBlankPng(int imageWidth, int imageHeight)
		{
			imageWidth = Math.Max(imageWidth, 1);
			imageHeight = Math.Max(imageHeight, 1);

			using (MemoryStream png = new MemoryStream())
			{
				png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);

				byte[] header = new byte[13];
				WriteBigEndianInt(header, 0, imageWidth);
				WriteBigEndianInt(header, 4, imageHeight);
				header[8] = 8;  // bit depth
				header[9] = 6;  // colour type: RGBA
				header[10] = 0; // compression
				header[11] = 0; // filter
				header[12] = 0; // no interlace
				WriteChunk(png, "IHDR", header);

				// Each row is a filter byte (0) followed by transparent black pixels.
				byte[] raw = new byte[imageHeight * (1 + imageWidth * 4)];
				using (MemoryStream compressed = new MemoryStream())
				{
					using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
					{
						zlib.Write(raw, 0, raw.Length);
					}
					WriteChunk(png, "IDAT", compressed.ToArray());
				}

				WriteChunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		private static void WriteBigEndianInt(byte[] data, int offset, int value)
		{
			data[offset] = (byte)(value >> 24);
			data[offset + 1] = (byte)(value >> 16);
			data[offset + 2] = (byte)(value >> 8);
			data[offset + 3] = (byte)value;
		}

		private static void WriteChunk(Stream stream, string type, byte[] data)
		{
			byte[] lengthBytes = new byte[4];
			WriteBigEndianInt(lengthBytes, 0, data.Length);
			stream.Write(lengthBytes, 0, 4);

			byte[] typeAndData = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
			Buffer.BlockCopy(data, 0, typeAndData, 4, data.Length);
			stream.Write(typeAndData, 0, typeAndData.Length);

			byte[] crcBytes = new byte[4];
			WriteBigEndianInt(crcBytes, 0, (int)Crc32(typeAndData));
			stream.Write(crcBytes, 0, 4);
		}

		private static uint[] s_crcTable;

		private static uint Crc32(byte[] data)
		{
			if (s_crcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						c = ((c & 1) != 0) ? (0xEDB88320u ^ (c >> 1)) : (c >> 1);
					}
					table[n] = c;
				}
				s_crcTable = table;
			}

			uint crc = 0xFFFFFFFFu;
			foreach (byte b in data)
			{
				crc = s_crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFFu;
		}
	}

	public class AudioClip : Object
	{
	}

	public class Mesh : Object
	{
	}

	/// <summary>A shader by name. Find hands back one shader object per name.</summary>
	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			Shader shader;
			if (!s_shaders.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader();
				shader.name = name;
				s_shaders[name] = shader;
			}
			return shader;
		}
	}

	/// <summary>A material: its shader and named float values, kept as set.</summary>
	public class Material : Object
	{
		private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (KeyValuePair<string, float> pair in source.m_floats)
			{
				m_floats[pair.Key] = pair.Value;
			}
		}

		public Shader shader { get; set; }

		public void SetFloat(string propertyName, float value)
		{
			m_floats[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			float value;
			m_floats.TryGetValue(propertyName, out value);
			return value;
		}
	}

	/// <summary>
	/// A text or binary asset. The constructors taking text or bytes are stand-in only (the engine
	/// makes these from files in the project).
	/// </summary>
	public class TextAsset : Object
	{
		private readonly byte[] m_bytes;

		public TextAsset(string text)
			: this(Encoding.UTF8.GetBytes(text ?? string.Empty))
		{
		}

		public TextAsset(byte[] bytes)
		{
			m_bytes = bytes ?? new byte[0];
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(m_bytes); }
		}

		public byte[] bytes
		{
			get { return m_bytes; }
		}

		public override string ToString()
		{
			return text;
		}
	}
}
