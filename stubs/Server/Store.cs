// Stand-in for the game's web server, its storage: the exchange maps, map reports, Simulacrum uploads, scores and corporate names, as XML files and map/thumbnail files in the data folder, and the replies built from them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace GameServer
{
    /// <summary>
    /// Files in the data folder: maps.xml with maps/&lt;id&gt;.pf1 and thumbnails/&lt;id&gt;.png,
    /// reports.xml, simulacrum.xml, scores.xml, cn.xml. Callers hold a lock on the store.
    /// </summary>
    internal class Store
    {
        // The keys the game enciphers its score and corporate name submissions with (ScoreTable,
        // CNPanel).
        private const string SCORE_KEY = "SCORE_CIPHER_KEY_PLACEHOLDER";
        private const string CN_KEY = "RC4_KEY_PLACEHOLDER";
        // The "recent" score table covers this many days.
        private const int RECENT_DAYS = 7;
        private const int MAX_SCORES = 500;

        private readonly string folder;
        private readonly Random random = new Random();

        public Store(string folder)
        {
            this.folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(this.folder);
        }

        private static int Now()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private XElement Load(string file, string root)
        {
            string path = Path.Combine(folder, file);
            if (!File.Exists(path))
                return new XElement(root);
            return XElement.Load(path);
        }

        private void Save(string file, XElement data)
        {
            data.Save(Path.Combine(folder, file));
        }

        private static string Attr(XElement e, string name)
        {
            XAttribute a = e.Attribute(name);
            return a == null ? string.Empty : a.Value;
        }

        private static int IntAttr(XElement e, string name)
        {
            int v;
            int.TryParse(Attr(e, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
            return v;
        }

        private static int NextId(XElement list)
        {
            int id = 0;
            foreach (XElement e in list.Elements())
                id = Math.Max(id, IntAttr(e, "id"));
            return id + 1;
        }

        private static string Xml(XElement e)
        {
            return e.ToString(SaveOptions.DisableFormatting);
        }

        #region exchange maps

        private string MapFile(int id)
        {
            return Path.Combine(folder, "maps", id + ".pf1");
        }

        private string ThumbnailFile(int id)
        {
            return Path.Combine(folder, "thumbnails", id + ".png");
        }

        /// <summary>
        /// The map's guid is the MD5 of its file, as the game works it out for a mission file.
        /// </summary>
        public int AddMap(string author, string title, int width, int height, string desc, string topic, byte[] map, byte[] thumbnail)
        {
            string guid = Convert.ToHexString(MD5.HashData(map)).ToLowerInvariant();
            XElement maps = Load("maps.xml", "maps");
            int id = NextId(maps);
            Directory.CreateDirectory(Path.Combine(folder, "maps"));
            Directory.CreateDirectory(Path.Combine(folder, "thumbnails"));
            File.WriteAllBytes(MapFile(id), map);
            if (thumbnail != null)
                File.WriteAllBytes(ThumbnailFile(id), thumbnail);
            maps.Add(new XElement("map",
                new XAttribute("id", id),
                new XAttribute("ts", Now()),
                new XAttribute("guid", guid),
                new XAttribute("author", author ?? string.Empty),
                new XAttribute("title", title ?? string.Empty),
                new XAttribute("width", width),
                new XAttribute("height", height),
                new XAttribute("desc", desc ?? string.Empty),
                new XAttribute("topic", topic ?? string.Empty),
                new XAttribute("downloads", 0)));
            Save("maps.xml", maps);
            return id;
        }

        private XElement FindMap(XElement maps, string guid)
        {
            return maps.Elements().FirstOrDefault(m => Attr(m, "guid") == guid);
        }

        /// <summary>
        /// The exchange list, newest first, gzip of &lt;maps&gt;&lt;m&gt; records as
        /// MissionHeapPanel.GetMapListFromMetadata reads them. Scores and median time come from the
        /// stored scores of each map's guid; r and n are the average and count of its ratings.
        /// </summary>
        public byte[] MapList()
        {
            XElement maps = Load("maps.xml", "maps");
            XElement scores = Load("scores.xml", "scores");
            XElement list = new XElement("maps");
            foreach (XElement m in maps.Elements().OrderByDescending(x => IntAttr(x, "id")))
            {
                int id = IntAttr(m, "id");
                List<int> best = BestTimes(scores, Attr(m, "guid"), false, string.Empty).Select(s => s.time).OrderBy(t => t).ToList();
                int median = 0;
                if (best.Count > 0)
                    median = best.Count % 2 == 1 ? best[best.Count / 2] : (best[best.Count / 2 - 1] + best[best.Count / 2]) / 2;
                FileInfo tn = new FileInfo(ThumbnailFile(id));
                FileInfo mf = new FileInfo(MapFile(id));
                list.Add(new XElement("m",
                    new XElement("i", id),
                    new XElement("t", Attr(m, "ts")),
                    new XElement("g", Attr(m, "guid")),
                    new XElement("a", Attr(m, "author")),
                    new XElement("l", Attr(m, "title")),
                    new XElement("w", Attr(m, "width")),
                    new XElement("h", Attr(m, "height")),
                    new XElement("e", Attr(m, "desc")),
                    new XElement("o", Attr(m, "downloads")),
                    new XElement("s", best.Count),
                    new XElement("d", median),
                    new XElement("r", AverageRating(m)),
                    new XElement("n", m.Elements("rating").Count()),
                    new XElement("p", Attr(m, "topic")),
                    new XElement("u", tn.Exists ? tn.Length : 0),
                    new XElement("f", mf.Exists ? mf.Length : 0)));
            }
            MemoryStream ms = new MemoryStream();
            using (GZipStream gz = new GZipStream(ms, CompressionLevel.Optimal))
            {
                byte[] xml = Encoding.UTF8.GetBytes(Xml(list));
                gz.Write(xml, 0, xml.Length);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// The thumbnail's bytes; empty when the map or its thumbnail is not here.
        /// </summary>
        public byte[] Thumbnail(string guid)
        {
            XElement m = FindMap(Load("maps.xml", "maps"), guid);
            if (m == null || !File.Exists(ThumbnailFile(IntAttr(m, "id"))))
                return new byte[0];
            return File.ReadAllBytes(ThumbnailFile(IntAttr(m, "id")));
        }

        /// <summary>
        /// The map file's bytes, counted as a download; empty when the map is not here.
        /// </summary>
        public byte[] Map(string guid)
        {
            XElement maps = Load("maps.xml", "maps");
            XElement m = FindMap(maps, guid);
            if (m == null || !File.Exists(MapFile(IntAttr(m, "id"))))
                return new byte[0];
            m.SetAttributeValue("downloads", IntAttr(m, "downloads") + 1);
            Save("maps.xml", maps);
            return File.ReadAllBytes(MapFile(IntAttr(m, "id")));
        }

        public string Report(string guid, string reason, string key, string user, string group)
        {
            XElement reports = Load("reports.xml", "reports");
            reports.Add(new XElement("report",
                new XAttribute("ts", Now()),
                new XAttribute("guid", guid),
                new XAttribute("reason", reason),
                new XAttribute("key", key),
                new XAttribute("user", user),
                new XAttribute("group", group)));
            Save("reports.xml", reports);
            return "0";
        }

        /// <summary>
        /// A player's rating (1 to 10) of a map, kept in the map's record (an exchange map's, else an
        /// uploaded Simulacrum mission's); a new rating from the same key replaces the old one.
        /// </summary>
        public string Rate(string guid, string rating, string key)
        {
            string file = "maps.xml";
            XElement maps = Load(file, "maps");
            XElement m = FindMap(maps, guid);
            if (m == null)
            {
                file = "simulacrum.xml";
                maps = Load(file, "sims");
                m = FindMap(maps, guid);
            }
            int value;
            if (m == null || !int.TryParse(rating, out value) || value < 1 || value > 10)
                return "1 Unknown map or rating.";
            m.Elements("rating").Where(x => Attr(x, "key") == key).Remove();
            m.Add(new XElement("rating", new XAttribute("key", key), new XAttribute("value", value)));
            Save(file, maps);
            return "0";
        }

        // The average of a record's ratings, to one decimal; "0" when it has none.
        private static string AverageRating(XElement m)
        {
            return m.Elements("rating").Any() ? Math.Round(m.Elements("rating").Average(x => IntAttr(x, "value")), 1).ToString(CultureInfo.InvariantCulture) : "0";
        }

        #endregion

        #region simulacrum

        /// <summary>
        /// The uploaded Simulacrum missions, newest first (only those of gameUID when it is given):
        /// &lt;d&gt;&lt;r&gt;&lt;i/&gt;&lt;n/&gt;&lt;c/&gt;&lt;t/&gt;&lt;e/&gt;&lt;a/&gt;&lt;m/&gt;&lt;/r&gt;&lt;/d&gt;.
        /// </summary>
        public string SimulacrumList(string gameUID)
        {
            XElement sims = Load("simulacrum.xml", "sims");
            XElement list = new XElement("d");
            foreach (XElement s in sims.Elements().OrderByDescending(x => IntAttr(x, "id")))
            {
                if (gameUID.Length > 0 && Attr(s, "guid") != gameUID)
                    continue;
                list.Add(new XElement("r",
                    new XElement("i", Attr(s, "id")),
                    new XElement("n", Attr(s, "name")),
                    new XElement("c", Attr(s, "code")),
                    new XElement("t", Attr(s, "ts")),
                    new XElement("e", Attr(s, "user")),
                    new XElement("a", AverageRating(s)),
                    new XElement("m", s.Elements("rating").Count())));
            }
            return Xml(list);
        }

        /// <summary>
        /// "0" when stored, else "1 message" (UploadMapManager shows the message).
        /// </summary>
        public string SimulacrumUpload(string code, string guid, string name, string user, string group, string key)
        {
            if (code.Length == 0 || name.Length == 0 || user.Length == 0)
                return "1 Mission code, name and user are needed.";
            XElement sims = Load("simulacrum.xml", "sims");
            if (sims.Elements().Any(s => Attr(s, "code") == code))
                return "1 This mission has already been uploaded.";
            sims.Add(new XElement("sim",
                new XAttribute("id", NextId(sims)),
                new XAttribute("ts", Now()),
                new XAttribute("guid", guid),
                new XAttribute("code", code),
                new XAttribute("name", name),
                new XAttribute("user", user),
                new XAttribute("group", group),
                new XAttribute("key", key)));
            Save("simulacrum.xml", sims);
            return "0";
        }

        #endregion

        #region scores

        private struct Best
        {
            public string user;
            public int time;
            public int plays;
        }

        /// <summary>
        /// Each user's best time on the mission, best first.
        /// </summary>
        private static List<Best> BestTimes(XElement scores, string guid, bool recent, string group)
        {
            int since = Now() - RECENT_DAYS * 24 * 3600;
            Dictionary<string, Best> best = new Dictionary<string, Best>();
            foreach (XElement s in scores.Elements())
            {
                if (Attr(s, "guid") != guid)
                    continue;
                if (recent && IntAttr(s, "ts") < since)
                    continue;
                if (group.Length > 0 && !string.Equals(Attr(s, "group"), group, StringComparison.OrdinalIgnoreCase))
                    continue;
                string user = Attr(s, "user");
                string id = user.ToUpperInvariant();
                Best b;
                if (!best.TryGetValue(id, out b))
                {
                    b.user = user;
                    b.time = int.MaxValue;
                }
                b.time = Math.Min(b.time, IntAttr(s, "time"));
                b.plays = Math.Max(b.plays, IntAttr(s, "plays"));
                best[id] = b;
            }
            return best.Values.OrderBy(b => b.time).ToList();
        }

        /// <summary>
        /// &lt;records&gt;&lt;r&gt;&lt;rank/&gt;&lt;user/&gt;&lt;time/&gt;&lt;plays/&gt;&lt;/r&gt;&lt;/records&gt;, at most
        /// 500 rows. Ranks count from 0 (ScoreTable shows rank + 1); equal times share a rank; with a
        /// user filter the rows keep their rank in the whole table.
        /// </summary>
        public string ScoreQuery(string guid, bool recent, string userFilter, string groupFilter)
        {
            List<Best> best = BestTimes(Load("scores.xml", "scores"), guid, recent, groupFilter.Trim());
            XElement records = new XElement("records");
            int rank = 0;
            int rows = 0;
            for (int i = 0; i < best.Count && rows < MAX_SCORES; i++)
            {
                if (i == 0 || best[i].time != best[i - 1].time)
                    rank = i;
                if (userFilter.Trim().Length > 0 && !string.Equals(best[i].user, userFilter.Trim(), StringComparison.OrdinalIgnoreCase))
                    continue;
                records.Add(new XElement("r",
                    new XElement("rank", rank),
                    new XElement("user", best[i].user),
                    new XElement("time", best[i].time),
                    new XElement("plays", best[i].plays)));
                rows++;
            }
            return Xml(records);
        }

        /// <summary>
        /// scoredata: hex of RC4(lines + MD5 of the lines), the lines being 1, guid, title,
        /// version, key, user, group, time, play count, last played.
        /// </summary>
        public string SubmitScore(string scoredata)
        {
            string[] f = Decode(scoredata, SCORE_KEY);
            if (f == null || f.Length < 10 || f[0] != "1")
                return "1 Bad score data.";
            int time, plays;
            if (!int.TryParse(f[7], out time) || !int.TryParse(f[8], out plays) || f[5].Length == 0)
                return "1 Bad score data.";
            XElement scores = Load("scores.xml", "scores");
            scores.Add(new XElement("score",
                new XAttribute("ts", Now()),
                new XAttribute("guid", f[1]),
                new XAttribute("title", f[2]),
                new XAttribute("version", f[3]),
                new XAttribute("key", f[4]),
                new XAttribute("user", f[5]),
                new XAttribute("group", f[6]),
                new XAttribute("time", time),
                new XAttribute("plays", plays),
                new XAttribute("lastPlayed", f[9])));
            Save("scores.xml", scores);
            return "0";
        }

        #endregion

        #region corporate names

        /// <summary>
        /// cndata: hex of RC4(gamekey, cnkey, logo, corporation, ceo, new (1|0), each a line, + MD5
        /// of those lines). A new entry needs a key not yet here, an edit one that is. Replies "0",
        /// else "1 message" (CNPanel shows the text from the third character).
        /// </summary>
        public string SubmitCN(string cndata)
        {
            string[] f = Decode(cndata, CN_KEY);
            if (f == null || f.Length < 6 || f[1].Length == 0)
                return "1 Bad corporate name data.";
            XElement cns = Load("cn.xml", "cns");
            XElement cn = cns.Elements().FirstOrDefault(c => Attr(c, "key") == f[1]);
            if (f[5] == "1")
            {
                if (cn != null)
                    return "1 Key has already been used.";
                cn = new XElement("cn", new XAttribute("key", f[1]));
                cns.Add(cn);
            }
            else if (cn == null)
            {
                return "1 Unknown key.";
            }
            cn.SetAttributeValue("gamekey", f[0]);
            cn.SetAttributeValue("logo", f[2]);
            cn.SetAttributeValue("name", f[3]);
            cn.SetAttributeValue("ceo", f[4]);
            cn.SetAttributeValue("ts", Now());
            Save("cn.xml", cns);
            return "0";
        }

        private static XElement CNRecord(string element, XElement cn)
        {
            return new XElement(element,
                new XElement("name", Attr(cn, "name")),
                new XElement("ceo", Attr(cn, "ceo")),
                new XElement("logo", Attr(cn, "logo")));
        }

        /// <summary>
        /// &lt;cn&gt;&lt;name/&gt;&lt;ceo/&gt;&lt;logo/&gt;&lt;/cn&gt; of one key, or "1 Unknown key."
        /// </summary>
        public string QueryCN(string cnkey)
        {
            XElement cn = Load("cn.xml", "cns").Elements().FirstOrDefault(c => Attr(c, "key") == cnkey);
            if (cn == null)
                return "1 Unknown key.";
            return Xml(CNRecord("cn", cn));
        }

        /// <summary>
        /// Up to count corporations in random order: &lt;d&gt;&lt;c&gt;&lt;name/&gt;&lt;ceo/&gt;&lt;logo/&gt;&lt;/c&gt;&lt;/d&gt;.
        /// </summary>
        public string RandomCN(int count)
        {
            List<XElement> all = Load("cn.xml", "cns").Elements().ToList();
            XElement d = new XElement("d");
            while (all.Count > 0 && d.Elements().Count() < count)
            {
                int i = random.Next(all.Count);
                d.Add(CNRecord("c", all[i]));
                all.RemoveAt(i);
            }
            return Xml(d);
        }

        #endregion

        /// <summary>
        /// Undoes the game's hex + RC4 and checks the MD5 it appends; the lines, or null when the
        /// data does not decode.
        /// </summary>
        private static string[] Decode(string hex, string key)
        {
            if (hex.Length == 0 || hex.Length % 2 != 0)
                return null;
            byte[] data;
            try
            {
                data = Convert.FromHexString(hex);
            }
            catch (FormatException)
            {
                return null;
            }
            string text = Encoding.UTF8.GetString(Cipher(Encoding.UTF8.GetBytes(key), data));
            if (text.Length < 32)
                return null;
            string plain = text.Substring(0, text.Length - 32);
            string hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(plain))).ToLowerInvariant();
            if (hash != text.Substring(text.Length - 32))
                return null;
            return plain.Split('\n');
        }

        // RC4: the same cipher enciphers and deciphers.
        private static byte[] Cipher(byte[] key, byte[] data)
        {
            byte[] s = new byte[256];
            for (int i = 0; i < 256; i++)
                s[i] = (byte)i;
            int j = 0;
            for (int i = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 255;
                byte t = s[i];
                s[i] = s[j];
                s[j] = t;
            }
            byte[] result = new byte[data.Length];
            int a = 0;
            int b = 0;
            for (int n = 0; n < data.Length; n++)
            {
                a = (a + 1) & 255;
                b = (b + s[a]) & 255;
                byte t = s[a];
                s[a] = s[b];
                s[b] = t;
                result[n] = (byte)(data[n] ^ s[(s[a] + s[b]) & 255]);
            }
            return result;
        }
    }
}
