// Stand-in for the game's server: the HTTP side (HttpListener on 127.0.0.1), the request body, the
// answer envelope and the one in-memory store the handlers keep their state in.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary> An answer with an error code the client maps to its ErrorCodes. </summary>
	public class GsError : Exception
	{
		public readonly int Code;
		public GsError(int code, string msg) : base(msg) { Code = code; }
	}

	/// <summary> One request: its action (the path after gs_api/), its fields and the caller's profile. </summary>
	public class Ctx
	{
		public string Action, UserAgent;
		public Dictionary<string, string> F;
		public JObject Me;
		public Dictionary<string, string> Headers = new Dictionary<string, string>();

		public string S(string name, string def = null)
		{
			string v;
			return F.TryGetValue(name, out v) && v != null ? v : def;
		}

		public int I(string name, int def = 0)
		{
			double d;
			return double.TryParse(S(name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? (int)d : def;
		}

		public bool Has(string name) { return F.ContainsKey(name); }

		/// <summary> A yes/no field: requests send "1"/"0" or "y"/"n". </summary>
		public int B(string name) { return S(name) == "1" || S(name) == "y" ? 1 : 0; }
	}

	/// <summary> Rows of every kind (profiles, guilds, members, matches...), each a JSON object with an id. </summary>
	public class Store
	{
		readonly Dictionary<string, List<JObject>> tables = new Dictionary<string, List<JObject>>();
		int nextId;

		public List<JObject> this[string kind]
		{
			get
			{
				List<JObject> t;
				if (!tables.TryGetValue(kind, out t))
					tables[kind] = t = new List<JObject>();
				return t;
			}
		}

		public JObject Add(string kind, JObject row)
		{
			row["id"] = ++nextId;
			this[kind].Add(row);
			return row;
		}

		public JObject Find(string kind, int id) { return this[kind].FirstOrDefault(r => (int)r["id"] == id); }

		public IEnumerable<JObject> Where(string kind, string key, JToken value)
		{
			return this[kind].Where(r => JToken.DeepEquals(r[key], value));
		}
	}

	public partial class Server
	{
		/// <summary> The server's clock: real time moved on by ClockShift (as a server running later). </summary>
		public static TimeSpan ClockShift = TimeSpan.Zero;
		public static DateTime UtcNow { get { return DateTime.UtcNow + ClockShift; } }
		public static string Now { get { return UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss"); } }
		public static long Time { get { return new DateTimeOffset(UtcNow).ToUnixTimeSeconds(); } }

		readonly HttpListener listener = new HttpListener();
		readonly Store db = new Store();
		readonly Dictionary<string, Func<Ctx, JToken>> handlers;

		public Server(int port)
		{
			handlers = Handlers();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		/// <summary> Listens and answers on a background thread, one request at a time. </summary>
		public void Start()
		{
			listener.Start();
			new Thread(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext c;
					try { c = listener.GetContext(); }
					catch (Exception) { return; }
					try { Answer(c); }
					catch (Exception e) { Console.Error.WriteLine(e); }
				}
			}) { IsBackground = true }.Start();
		}

		public void Stop() { listener.Stop(); }

		void Answer(HttpListenerContext c)
		{
			string path = c.Request.Url.AbsolutePath;
			int at = path.IndexOf("gs_api/", StringComparison.Ordinal);
			var ctx = new Ctx { Action = at < 0 ? path : path.Substring(at + 7), UserAgent = c.Request.Headers["X-GS-User-Agent"] ?? "" };
			byte[] body;
			using (var ms = new MemoryStream())
			{
				c.Request.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}
			var root = new JObject();
			Func<Ctx, JToken> handler;
			try
			{
				ctx.F = ReadFields(body);
				ctx.Me = Profile(Cookie(c.Request.Headers["X-GS-Cookie"]));
				EndTournamentDays();
				string action = ctx.Action.StartsWith("validate_action/") ? "validate_action/" : ctx.Action;
				if (!handlers.TryGetValue(action, out handler))
					throw new GsError(104, "unknown request " + ctx.Action);
				root["error"] = new JObject { ["code"] = -1 };
				root["result"] = handler(ctx) ?? new JObject();
				root["status"] = "ok";
			}
			catch (Exception e)
			{
				root.Remove("result");
				root["error"] = new JObject { ["code"] = (e as GsError)?.Code ?? (e is JsonException ? 903 : 500), ["title"] = "error", ["msg"] = e.Message };
				root["status"] = "error";
			}
			root["ip"] = c.Request.RemoteEndPoint?.Address.ToString();
			root["time"] = Time;
			Console.WriteLine(ctx.Action + " -> " + root["status"]);
			var text = new StringBuilder();
			Write(text, root);
			byte[] bytes = Encoding.UTF8.GetBytes(text.ToString());
			c.Response.ContentType = "application/json";
			c.Response.Headers["GS-Content-Type"] = "application/json";
			foreach (var h in ctx.Headers)
				c.Response.Headers[h.Key] = h.Value;
			c.Response.ContentLength64 = bytes.Length;
			c.Response.OutputStream.Write(bytes, 0, bytes.Length);
			c.Response.Close();
		}

		/// <summary> The body is a JSON object of the form fields, gzipped (MyUtil.GetPlainFormData). </summary>
		static Dictionary<string, string> ReadFields(byte[] body)
		{
			if (body.Length > 1 && body[0] == 0x1f && body[1] == 0x8b)
				body = Gunzip(body);
			string s = Encoding.UTF8.GetString(body).Trim();
			if (s.Length == 0)
				return new Dictionary<string, string>();
			try { return JsonConvert.DeserializeObject<Dictionary<string, string>>(s); }
			catch (JsonException) { throw new GsError(903, "body is not a JSON object of fields"); }
		}

		/// <summary> account_id from X-GS-Cookie, or the device id for a guest. </summary>
		static string Cookie(string cookie)
		{
			var parts = (cookie ?? "").Split(';').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1]);
			string id;
			if (parts.TryGetValue("account_id", out id) && id != "guest" && id != "")
				return id;
			return parts.TryGetValue("device_identifer", out id) ? id : "anonymous";
		}

		/// <summary> The caller's profile row, made on the first request of an account. </summary>
		JObject Profile(string account)
		{
			return db.Where("profiles", "account_id", account).FirstOrDefault() ?? db.Add("profiles", new JObject
			{
				["account_id"] = account, ["name"] = account, ["country"] = "", ["level"] = 1, ["revision"] = 0, ["new_revision"] = 0,
				["rating"] = 0, ["wins"] = 0, ["likes"] = 0, ["contribution"] = 0, ["friends"] = new JArray(), ["updated"] = Now, ["created"] = Now
			});
		}

		/// <summary> A *_b64_gzip_xml_data field: base64 of the gzipped JSON text the client unpacks. </summary>
		public static string Pack(JToken data)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(data.ToString(Formatting.None));
			using (var ms = new MemoryStream())
			{
				using (var gz = new GZipStream(ms, CompressionLevel.Optimal))
					gz.Write(bytes, 0, bytes.Length);
				return Convert.ToBase64String(ms.ToArray());
			}
		}

		public static byte[] Gunzip(byte[] data)
		{
			using (var gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
			using (var ms = new MemoryStream())
			{
				gz.CopyTo(ms);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// JSON with ": " and ", " between items: the profile load reader looks for
		/// `data_format": "json` and `data": {"` in the raw text.
		/// </summary>
		static void Write(StringBuilder sb, JToken t)
		{
			if (t is JObject)
			{
				sb.Append('{');
				string sep = "";
				foreach (var p in (JObject)t)
				{
					sb.Append(sep).Append(JsonConvert.ToString(p.Key)).Append(": ");
					Write(sb, p.Value);
					sep = ", ";
				}
				sb.Append('}');
			}
			else if (t is JArray)
			{
				sb.Append('[');
				string sep = "";
				foreach (var i in (JArray)t)
				{
					sb.Append(sep);
					Write(sb, i);
					sep = ", ";
				}
				sb.Append(']');
			}
			else
				sb.Append(t.ToString(Formatting.None));
		}
	}
}
