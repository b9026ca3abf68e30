// Stand-in of Unity 4's WWW and WWWForm: real HTTP GET, or POST of a urlencoded form, run in
// the background; the proxy is the one the http_proxy setting names.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
	}

	public sealed class WWW
	{
		static HttpClient client;
		static string clientProxy;
		volatile bool done;
		byte[] bytes = new byte[0];
		public string error;
		public readonly string url;

		static HttpClient Client()
		{
			string proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
			lock (typeof(WWW))
			{
				if (client == null || proxy != clientProxy)
				{
					HttpClientHandler handler = new HttpClientHandler();
					handler.UseProxy = !string.IsNullOrEmpty(proxy);
					if (handler.UseProxy) handler.Proxy = new WebProxy(proxy);
					client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(15) };
					clientProxy = proxy;
				}
				return client;
			}
		}

		public WWW(string url) : this(url, null) { }
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			HttpClient http = Client();
			Interlocked.Increment(ref Engine.waitingOnIO);
			Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage reply = form == null
						? await http.GetAsync(url)
						: await http.PostAsync(url, new FormUrlEncodedContent(form.fields));
					bytes = await reply.Content.ReadAsByteArrayAsync();
					if (!reply.IsSuccessStatusCode) error = (int)reply.StatusCode + " " + reply.ReasonPhrase;
				}
				catch (Exception e)
				{
					while (e.InnerException != null) e = e.InnerException;
					error = e.Message;
				}
				done = true;
				Interlocked.Decrement(ref Engine.waitingOnIO);
			});
		}

		public bool isDone { get { return done; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public string data { get { return text; } }
		/// <summary>
		/// Returns a new 1x1 texture named after the URL and ignores the downloaded bytes, unlike
		/// Unity, whose texture property decodes the downloaded image.
		/// </summary>
		public Texture2D texture { get { return new Texture2D(1, 1) { name = url }; } }
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
		public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
	}
}
