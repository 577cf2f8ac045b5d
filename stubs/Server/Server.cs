// Stand-in for the game's web server (maps, Simulacrum list and uploads, score tables, corporate names): a small HTTP server on 127.0.0.1 that answers from what was uploaded to it, kept as plain files in its data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    /// <summary>
    /// new Server(dataFolder); Start(); BaseUrl is http://127.0.0.1:PORT (set it as PROGRAM_SERVER so
    /// the game's requests come here); Stop(). A request is routed by the last segment of its path,
    /// as the game's URLs name them (queryMaps.php, scoreQuery.php, ...).
    /// </summary>
    public class Server
    {
        private readonly Store store;
        private HttpListener listener;
        private Task loop;

        public string BaseUrl { get; private set; }

        public Server(string dataFolder)
        {
            store = new Store(dataFolder);
        }

        /// <summary>
        /// Puts a mission on the exchange, as the site's own upload page did (the game has no call
        /// for it): a mission file (.pf1) and its thumbnail (PNG, or null). Returns the map's id.
        /// </summary>
        public int AddMap(string author, string title, int width, int height, string desc, string topic, byte[] map, byte[] thumbnail)
        {
            lock (store)
            {
                return store.AddMap(author, title, width, height, desc, topic, map, thumbnail);
            }
        }

        public void Start()
        {
            for (int attempt = 0; ; attempt++)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                HttpListener l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try
                {
                    l.Start();
                }
                catch (HttpListenerException)
                {
                    // Another process took the port between the probe and the start.
                    l.Close();
                    if (attempt < 5)
                        continue;
                    throw;
                }
                listener = l;
                BaseUrl = "http://127.0.0.1:" + port;
                break;
            }
            HttpListener current = listener;
            loop = Task.Run(() => Serve(current));
        }

        public void Stop()
        {
            if (listener == null)
                return;
            listener.Close();
            try
            {
                loop.Wait(2000);
            }
            catch (AggregateException)
            {
            }
            listener = null;
            loop = null;
        }

        private void Serve(HttpListener l)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = l.GetContext();
                }
                catch (Exception)
                {
                    // Closed by Stop.
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                Dictionary<string, string> form = ParseForm(body);
                string path = context.Request.Url.AbsolutePath;
                string page = path.Substring(path.LastIndexOf('/') + 1);
                byte[] reply;
                lock (store)
                {
                    reply = Route(page, form);
                }
                if (reply == null)
                {
                    response.StatusCode = 404;
                    reply = Encoding.UTF8.GetBytes("Not found: " + page);
                }
                response.ContentLength64 = reply.Length;
                response.OutputStream.Write(reply, 0, reply.Length);
            }
            catch (Exception e)
            {
                try
                {
                    response.StatusCode = 500;
                    byte[] msg = Encoding.UTF8.GetBytes(e.Message);
                    response.OutputStream.Write(msg, 0, msg.Length);
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private byte[] Route(string page, Dictionary<string, string> form)
        {
            switch (page)
            {
                case "queryMaps.php":
                    string query = Field(form, "query");
                    if (query == "maplist")
                        return store.MapList();
                    if (query == "thumbnail")
                        return store.Thumbnail(Field(form, "guid"));
                    if (query == "map")
                        return store.Map(Field(form, "guid"));
                    return Text("1 Unknown query.");
                case "reportMap.php":
                    return Text(store.Report(Field(form, "guid"), Field(form, "reason"), Field(form, "key"), Field(form, "user"), Field(form, "group")));
                case "rateMap.php":
                    return Text(store.Rate(Field(form, "guid"), Field(form, "rating"), Field(form, "key")));
                case "simulacrumQuery.php":
                    return Text(store.SimulacrumList(Field(form, "gameUID")));
                case "simulacrumUpload.php":
                    return Text(store.SimulacrumUpload(Field(form, "code"), Field(form, "guid"), Field(form, "name"), Field(form, "user"), Field(form, "group"), Field(form, "key")));
                case "scoreQuery.php":
                    return Text(store.ScoreQuery(Field(form, "gameUID"), Field(form, "timefilter") == "1", Field(form, "userfilter"), Field(form, "groupfilter")));
                case "submitScore.php":
                    return Text(store.SubmitScore(Field(form, "scoredata")));
                case "submitCN.php":
                    return Text(store.SubmitCN(Field(form, "cndata")));
                case "queryCN.php":
                    if (form.ContainsKey("cnkey"))
                        return Text(store.QueryCN(Field(form, "cnkey")));
                    int count;
                    int.TryParse(Field(form, "rand"), out count);
                    return Text(store.RandomCN(count));
            }
            return null;
        }

        private static byte[] Text(string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }

        private static string Field(Dictionary<string, string> form, string name)
        {
            string v;
            return form.TryGetValue(name, out v) ? v : string.Empty;
        }

        // application/x-www-form-urlencoded, as WWWForm and WebClient.UploadValues send it.
        private static Dictionary<string, string> ParseForm(string body)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
                form[name] = value;
            }
            return form;
        }
    }
}
