// Stand-in for UnityEngine's WWW and WWWForm: a real HTTP GET/POST through HttpClient on a background task; a coroutine that yields it waits until it is done.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// The one setting for the game's web server: when the environment variable PROGRAM_SERVER is
    /// set (e.g. http://127.0.0.1:PORT), every web request the game makes (all of them go to its own
    /// server) is sent to PROGRAM_SERVER + the original path instead; without it the game's own
    /// addresses stand. WWW maps its URL here; the game's WebClient calls come through the
    /// WebRequest prefixes registered when this assembly loads.
    /// </summary>
    internal static class GameServerAddress
    {
        public static string Map(string url)
        {
            string server = Environment.GetEnvironmentVariable("PROGRAM_SERVER");
            Uri uri;
            if (string.IsNullOrEmpty(server) || url.StartsWith(server, StringComparison.OrdinalIgnoreCase)
                || !Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                return url;
            return server.TrimEnd('/') + uri.PathAndQuery;
        }

        private sealed class Creator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateDefault(new Uri(Map(uri.AbsoluteUri)));
            }
        }

        [ModuleInitializer]
        internal static void RegisterHosts()
        {
            WebRequest.RegisterPrefix("http://", new Creator());
            WebRequest.RegisterPrefix("https://", new Creator());
        }
    }

    public sealed class WWWForm
    {
        private StringBuilder m_Data = new StringBuilder();
        private Dictionary<string, string> m_Headers = new Dictionary<string, string>();

        public WWWForm()
        {
            m_Headers["Content-Type"] = "application/x-www-form-urlencoded";
        }

        public void AddField(string fieldName, string value)
        {
            if (m_Data.Length > 0)
                m_Data.Append('&');
            m_Data.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string>(m_Headers); }
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(m_Data.ToString()); }
        }
    }

    public sealed class WWW : IDisposable, IYieldWait
    {
        private static readonly HttpClient s_Client = new HttpClient();

        private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        private volatile bool m_Done;
        private byte[] m_Bytes = new byte[0];
        private string m_Error;

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            HttpRequestMessage request;
            try
            {
                request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, GameServerAddress.Map(url));
                if (postData != null)
                    request.Content = new ByteArrayContent(postData);
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else
                        {
                            request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_Error = e.Message;
                m_Done = true;
                return;
            }
            Task.Run(() => Send(request));
        }

        private async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (request)
                using (HttpResponseMessage response = await s_Client.SendAsync(request, m_Cancel.Token))
                {
                    m_Bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                        m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_Error = e is OperationCanceledException ? "Aborted" : e.Message;
            }
            m_Done = true;
        }

        // A frame that waits on the request lasts until its reply (at most 10 s), so the coroutine
        // goes on in the next frame whatever the network's speed.
        public bool keepWaiting { get { SpinWait.SpinUntil(() => m_Done, 10000); return !m_Done; } }

        // Null when the request succeeded.
        public string error
        {
            get { return m_Done ? m_Error : null; }
        }

        public byte[] bytes
        {
            get
            {
                if (!m_Done)
                    throw new InvalidOperationException("WWW is not ready downloading yet");
                return m_Bytes;
            }
        }

        public string text
        {
            get
            {
                byte[] b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        public void Dispose()
        {
            if (!m_Done)
                m_Cancel.Cancel();
        }
    }
}
