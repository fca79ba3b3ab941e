// Stand-in of the Unity engine (see README): WWW, real HTTP requests over System.Net.Http and file:// reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>A web request that runs in the background; the frame loop waits for pending ones before each frame,
	/// so game time never runs ahead of a real request.</summary>
	public sealed class WWW : IDisposable
	{
		private static readonly HttpClient s_Client = new HttpClient();
		private static readonly List<WWW> s_Pending = new List<WWW>();

		private readonly string m_Url;
		private readonly Task m_Task;
		private volatile bool m_IsDone;
		private byte[] m_Bytes = new byte[0];
		private string m_Error;
		private Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();
		private Texture2D m_Texture;

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, null)
		{
		}

		/// <summary>GET, or POST when postData is given, with the headers of the table.</summary>
		public WWW(string url, byte[] postData, Hashtable headers)
		{
			m_Url = url;
			lock (s_Pending)
			{
				s_Pending.Add(this);
			}
			m_Task = Task.Run(() => Run(postData, headers));
		}

		public string url
		{
			get { return m_Url; }
		}

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public float progress
		{
			get { return m_IsDone ? 1f : 0f; }
		}

		/// <summary>Null on success, else a message ("404 Not Found", a connection failure...).</summary>
		public string error
		{
			get { return m_IsDone ? m_Error : null; }
		}

		public byte[] bytes
		{
			get { return m_IsDone ? m_Bytes : new byte[0]; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		/// <summary>The response's headers with upper-case names, plus "STATUS" holding the status line.</summary>
		public Dictionary<string, string> responseHeaders
		{
			get { return m_IsDone ? m_ResponseHeaders : new Dictionary<string, string>(); }
		}

		/// <summary>A texture for the downloaded image (its size only).</summary>
		public Texture2D texture
		{
			get
			{
				if (m_Texture == null)
				{
					m_Texture = Texture2D.FromBytes(Path.GetFileNameWithoutExtension(m_Url), bytes);
				}
				return m_Texture;
			}
		}

		public void Dispose()
		{
		}

		private async Task Run(byte[] a_PostData, Hashtable a_Headers)
		{
			try
			{
				Uri uri = new Uri(m_Url);
				if (uri.IsFile)
				{
					if (File.Exists(uri.LocalPath))
					{
						m_Bytes = File.ReadAllBytes(uri.LocalPath);
					}
					else
					{
						m_Error = "Couldn't open file " + uri.LocalPath;
					}
					return;
				}
				HttpRequestMessage request = new HttpRequestMessage(a_PostData != null ? HttpMethod.Post : HttpMethod.Get, uri);
				if (a_PostData != null)
				{
					request.Content = new ByteArrayContent(a_PostData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (a_Headers != null)
				{
					foreach (DictionaryEntry header in a_Headers)
					{
						string name = header.Key.ToString();
						string value = header.Value == null ? string.Empty : header.Value.ToString();
						if (request.Content != null && name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							request.Content.Headers.Remove(name);
							request.Content.Headers.TryAddWithoutValidation(name, value);
						}
						else
						{
							request.Headers.TryAddWithoutValidation(name, value);
						}
					}
				}
				using (HttpResponseMessage response = await s_Client.SendAsync(request).ConfigureAwait(false))
				{
					Dictionary<string, string> headers = new Dictionary<string, string>();
					headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
					{
						headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					}
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
					{
						headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					}
					m_ResponseHeaders = headers;
					m_Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
					{
						m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				m_Error = e is HttpRequestException || e is TaskCanceledException ? e.Message : e.GetType().Name + ": " + e.Message;
			}
			finally
			{
				m_IsDone = true;
			}
		}

		/// <summary>Blocks until every request started so far has finished (the frame loop calls this before each frame).</summary>
		internal static void WaitForPending()
		{
			WWW[] pending;
			lock (s_Pending)
			{
				pending = s_Pending.ToArray();
				s_Pending.Clear();
			}
			foreach (WWW www in pending)
			{
				try
				{
					www.m_Task.Wait();
				}
				catch (AggregateException)
				{
				}
			}
		}
	}
}
