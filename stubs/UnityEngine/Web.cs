// Stand-in for Unity's WWW and WWWForm: real HTTP through HttpClient. Only addresses that the URL
// map names are ever called; any other URL fails at once with an error, without network.
//
// Settings (environment variables):
//   ALLEREN_SERVER_PORT  port of the local server stand-in (stubs/Server); default 8642
//   ALLEREN_URL_MAP      "prefix=target;prefix=target ..." pairs that replace the start of a URL;
//                        default: the game's API hosts to http://127.0.0.1:<port>/api/ and its
//                        resource (CDN) hosts to http://127.0.0.1:<port>/cdn/
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> m_pFields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { m_pFields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty)); }

		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
	}

	public sealed class WWW : IDisposable
	{
		static HttpClient s_pClient;
		static List<Task> s_pRunning = new List<Task>();

		/// <summary>Requests that have not finished yet.</summary>
		internal static int InFlight
		{
			get
			{
				s_pRunning.RemoveAll(t => t.IsCompleted);
				return s_pRunning.Count;
			}
		}

		readonly Task<(byte[] body, string error)> m_pTask;
		readonly string m_pUrl;
		byte[] m_pBytes;
		string m_pError;
		bool m_bDone;

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			m_pUrl = url;
			string target = Map(url);
			if (target == null)
			{
				m_pTask = Task.FromResult<(byte[], string)>((null, "no address for " + url + " in ALLEREN_URL_MAP"));
				return;
			}
			if (s_pClient == null) { s_pClient = new HttpClient { Timeout = TimeSpan.FromSeconds(20) }; }
			m_pTask = Send(target, form);
			s_pRunning.Add(m_pTask);
		}

		static async Task<(byte[], string)> Send(string target, WWWForm form)
		{
			try
			{
				using (HttpResponseMessage res = form == null
					? await s_pClient.GetAsync(target).ConfigureAwait(false)
					: await s_pClient.PostAsync(target, new FormUrlEncodedContent(form.m_pFields)).ConfigureAwait(false))
				{
					byte[] body = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!res.IsSuccessStatusCode) { return (body, (int)res.StatusCode + " " + res.ReasonPhrase); }
					return (body, null);
				}
			}
			catch (Exception ex)
			{
				return (null, ex.Message);
			}
		}

		static string DefaultMap
		{
			get
			{
				string port = Environment.GetEnvironmentVariable("ALLEREN_SERVER_PORT");
				string local = "http://127.0.0.1:" + (string.IsNullOrEmpty(port) ? "8642" : port) + "/";
				return string.Join(";",
					"https://test-api.game-service.example/=" + local + "api/",
					"https://api.game-service.example/=" + local + "api/",
					"https://test-cdn.game-resources.example/=" + local + "cdn/",
					"https://cdn.game-resources.example/=" + local + "cdn/",
					"http://test-cdn.app.example/=" + local + "cdn/",
					"http://cdn.app.example/=" + local + "cdn/");
			}
		}

		/// <summary>The address a URL is sent to, or null when the map names none.</summary>
		static string Map(string url)
		{
			string map = Environment.GetEnvironmentVariable("ALLEREN_URL_MAP");
			if (string.IsNullOrEmpty(map)) { map = DefaultMap; }
			foreach (string pair in map.Split(new[] { ';', ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && url.StartsWith(pair.Substring(0, eq), StringComparison.Ordinal))
				{
					return pair.Substring(eq + 1) + url.Substring(eq);
				}
			}
			return null;
		}

		/// <summary>Blocks until the request has finished.</summary>
		internal void Wait()
		{
			if (m_bDone) { return; }
			var (body, error) = m_pTask.GetAwaiter().GetResult();
			m_pBytes = body ?? new byte[0];
			m_pError = error;
			m_bDone = true;
		}

		public string error { get { Wait(); return m_pError; } }

		public byte[] bytes { get { Wait(); return m_pBytes; } }

		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public Texture2D texture
		{
			get
			{
				var tex = new Texture2D(0, 0);
				tex.LoadImage(bytes);
				tex.name = m_pUrl.Substring(m_pUrl.LastIndexOf('/') + 1);
				return tex;
			}
		}

		public AudioClip GetAudioClip() { return new AudioClip(m_pUrl.Substring(m_pUrl.LastIndexOf('/') + 1)); }

		public void Dispose() { }
	}
}
