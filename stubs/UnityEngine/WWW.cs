// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm. A WWW makes a real HTTP request
// (System.Net.Http.HttpClient) in the background: GET, or POST when it has post data. A coroutine
// that yields it resumes on the next frame, that frame waiting for the answer. error is null on
// success and holds the message on failure (including "404 Not Found" style answers for non-2xx
// statuses).
using System;
using System.Collections.Generic;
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
		private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
		private volatile bool m_isDone;
		private Task m_task;
		private byte[] m_bytes = new byte[0];
		private string m_error;

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			HttpRequestMessage request;
			try
			{
				request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			}
			catch (Exception e)
			{
				Complete(null, e.Message);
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
					string error = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
					Complete(body, error);
				}
			}
			catch (Exception e)
			{
				Complete(null, e.Message);
			}
			finally
			{
				request.Dispose();
			}
		}

		private void Complete(byte[] body, string error)
		{
			lock (m_lock)
			{
				if (m_isDone)
				{
					return;
				}
				m_bytes = body ?? new byte[0];
				m_error = error;
				m_isDone = true;
			}
		}

		public bool isDone
		{
			get { return m_isDone; }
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

		/// <summary>Cancels a request still running; a WWW disposed before it is done ends with an error.</summary>
		public void Dispose()
		{
			if (!m_isDone)
			{
				m_cancel.Cancel();
				Complete(null, "aborted");
			}
		}
	}

	/// <summary>A form for FB.API, which sends nothing: it keeps none of its fields.</summary>
	public sealed class WWWForm
	{
		public void AddField(string fieldName, string value)
		{
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
		}
	}
}
