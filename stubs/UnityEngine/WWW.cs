// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm. A WWW makes a real HTTP request
// (System.Net.Http.HttpClient) in the background: GET, or POST when it has a form or post data.
// A coroutine that yields it resumes on the next frame, that frame waiting for the answer. error
// is null on success and holds the message on failure (including "404 Not Found" style answers for
// non-2xx statuses).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		private static readonly HttpClient s_client = new HttpClient();

		private readonly object m_lock = new object();
		private readonly string m_url;
		private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
		private volatile bool m_isDone;
		private Task m_task;
		private byte[] m_bytes = new byte[0];
		private string m_error;
		private Dictionary<string, string> m_responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public WWW(string url) : this(url, null, (Dictionary<string, string>)null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data, form == null ? null : form.headers)
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, (Dictionary<string, string>)null)
		{
		}

		public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData, ToDictionary(headers))
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_url = url;
			HttpRequestMessage request;
			try
			{
				request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			}
			catch (Exception e)
			{
				Complete(null, null, e.Message);
				return;
			}
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
			}
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> header in headers)
				{
					if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
					{
						request.Content.Headers.Remove(header.Key);
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
			}
			if (postData != null && request.Content.Headers.ContentType == null)
			{
				request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}
			m_task = Task.Run(() => Send(request));
		}

		/// <summary>
		/// Blocks until the request has finished. A coroutine that yields a WWW resumes on the
		/// next frame after the answer (that frame lasts as long as the request), so runs that talk
		/// to a server repeat frame for frame.
		/// </summary>
		internal void Internal_WaitUntilDone()
		{
			Task task = m_task;
			if (!m_isDone && task != null)
			{
				try
				{
					task.Wait();
				}
				catch (AggregateException)
				{
				}
			}
		}

		private async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await s_client.SendAsync(request, m_cancel.Token).ConfigureAwait(false))
				{
					byte[] body = await response.Content.ReadAsByteArrayAsync(m_cancel.Token).ConfigureAwait(false);
					Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
					{
						headers[header.Key] = string.Join(", ", header.Value);
					}
					foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
					{
						headers[header.Key] = string.Join(", ", header.Value);
					}
					string error = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
					Complete(body, headers, error);
				}
			}
			catch (Exception e)
			{
				Complete(null, null, e.Message);
			}
			finally
			{
				request.Dispose();
			}
		}

		private void Complete(byte[] body, Dictionary<string, string> headers, string error)
		{
			lock (m_lock)
			{
				if (m_isDone)
				{
					return;
				}
				m_bytes = body ?? new byte[0];
				if (headers != null)
				{
					m_responseHeaders = headers;
				}
				m_error = error;
				m_isDone = true;
			}
		}

		private static Dictionary<string, string> ToDictionary(Hashtable headers)
		{
			if (headers == null)
			{
				return null;
			}
			Dictionary<string, string> result = new Dictionary<string, string>();
			foreach (DictionaryEntry entry in headers)
			{
				result[entry.Key.ToString()] = entry.Value == null ? string.Empty : entry.Value.ToString();
			}
			return result;
		}

		public string url
		{
			get { return m_url; }
		}

		public bool isDone
		{
			get { return m_isDone; }
		}

		public float progress
		{
			get { return m_isDone ? 1f : 0f; }
		}

		public string error
		{
			get
			{
				lock (m_lock)
				{
					return m_error;
				}
			}
		}

		public byte[] bytes
		{
			get
			{
				lock (m_lock)
				{
					return m_bytes;
				}
			}
		}

		/// <summary>The body as UTF-8 text; empty until done.</summary>
		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		/// <summary>A new texture holding the downloaded image bytes.</summary>
		public Texture2D texture
		{
			get
			{
				Texture2D result = new Texture2D(2, 2);
				result.LoadImage(bytes);
				return result;
			}
		}

		public Dictionary<string, string> responseHeaders
		{
			get
			{
				lock (m_lock)
				{
					return m_responseHeaders;
				}
			}
		}

		/// <summary>Cancels a request still running; a WWW disposed before it is done ends with an error.</summary>
		public void Dispose()
		{
			if (!m_isDone)
			{
				m_cancel.Cancel();
				Complete(null, null, "aborted");
			}
		}
	}

	public sealed class WWWForm
	{
		private readonly List<string> m_fieldNames = new List<string>();
		private readonly List<byte[]> m_fieldData = new List<byte[]>();
		private readonly List<string> m_fileNames = new List<string>();
		private readonly List<string> m_mimeTypes = new List<string>();
		private readonly string m_boundary = "----WWWFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);
		private bool m_containsFiles;

		public void AddField(string fieldName, string value)
		{
			AddField(fieldName, value, Encoding.UTF8);
		}

		public void AddField(string fieldName, string value, Encoding e)
		{
			m_fieldNames.Add(fieldName);
			m_fileNames.Add(null);
			m_fieldData.Add(e.GetBytes(value ?? string.Empty));
			m_mimeTypes.Add("text/plain; charset=\"" + e.WebName + "\"");
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			AddBinaryData(fieldName, contents, null, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			AddBinaryData(fieldName, contents, fileName, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			m_containsFiles = true;
			m_fieldNames.Add(fieldName);
			m_fileNames.Add(fileName ?? fieldName + ".dat");
			m_fieldData.Add(contents ?? new byte[0]);
			m_mimeTypes.Add(mimeType ?? "application/octet-stream");
		}

		/// <summary>Content-Type of the body: url-encoded, or multipart when it holds binary data.</summary>
		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> result = new Dictionary<string, string>();
				result["Content-Type"] = m_containsFiles
					? "multipart/form-data; boundary=\"" + m_boundary + "\""
					: "application/x-www-form-urlencoded";
				return result;
			}
		}

		public byte[] data
		{
			get
			{
				MemoryStream stream = new MemoryStream();
				if (m_containsFiles)
				{
					for (int i = 0; i < m_fieldNames.Count; i++)
					{
						Write(stream, "--" + m_boundary + "\r\n");
						if (m_fileNames[i] != null)
						{
							Write(stream, "Content-Disposition: form-data; name=\"" + m_fieldNames[i] + "\"; filename=\"" + m_fileNames[i] + "\"\r\n");
						}
						else
						{
							Write(stream, "Content-Disposition: form-data; name=\"" + m_fieldNames[i] + "\"\r\n");
						}
						Write(stream, "Content-Type: " + m_mimeTypes[i] + "\r\n\r\n");
						stream.Write(m_fieldData[i], 0, m_fieldData[i].Length);
						Write(stream, "\r\n");
					}
					Write(stream, "--" + m_boundary + "--\r\n");
				}
				else
				{
					for (int i = 0; i < m_fieldNames.Count; i++)
					{
						if (i > 0)
						{
							Write(stream, "&");
						}
						Write(stream, Uri.EscapeDataString(m_fieldNames[i]) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(m_fieldData[i])));
					}
				}
				return stream.ToArray();
			}
		}

		private static void Write(MemoryStream stream, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
