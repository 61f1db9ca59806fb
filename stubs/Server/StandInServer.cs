// Stand-in for the game's API server and its resource CDN, on 127.0.0.1. It answers each API by
// name (POST /api/v1/<api>, a form) from the JSON files in data/, filling in what the request
// carries and keeping in memory the per-user state that the game reads back; it serves the files
// in cdn/ (GET /cdn/<path>), and a "<folder>.zip" asked for is zipped on request from that folder.
// It knows nothing of the game's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace StandIn
{
	/// <summary>How the server answers; set at start (tests) or from the environment (Program).</summary>
	public sealed class ServerOptions
	{
		/// <summary>"normal", "maintenance" (start_up answers status "99") or "forced_update" (a newer forced version).</summary>
		public string Mode = "normal";
		/// <summary>timenow tells the game to take the server's heart counts (heart and extra heart).</summary>
		public bool ForceHeart;
		/// <summary>timenow reports a linked Facebook account as signed out.</summary>
		public bool FacebookSignedOut;
	}

	/// <summary>One player's state, kept in memory.</summary>
	public sealed class User
	{
		public string Id, Uid, FacebookId;
		/// <summary>The account that this user's Facebook sign-in is linked to.</summary>
		public string FacebookAccountUid;
		public int Heart, ExtraHeart;
		public bool FacebookSignedIn;
		public string SelectRouteId = "2";
		public readonly Dictionary<string, JsonObject> Routes = new Dictionary<string, JsonObject>();
		public readonly List<string> Albums = new List<string>(), ExtraScenarios = new List<string>();
		public readonly List<string> Branches = new List<string>(), RouteBranches = new List<string>();
		public readonly List<string> ReadNews = new List<string>(), ReceivedPresents = new List<string>();
	}

	public sealed class StandInServer : IDisposable
	{
		static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		readonly HttpListener m_pListener = new HttpListener();
		readonly string m_pRoot = Path.Combine(AppContext.BaseDirectory, "server");
		readonly object m_pLock = new object();
		int m_sNextUser;

		public ServerOptions Options { get; } = new ServerOptions();

		public Dictionary<string, User> Users { get; } = new Dictionary<string, User>();

		/// <summary>Every API call received, in order: the api's name and its form.</summary>
		public List<KeyValuePair<string, Dictionary<string, string>>> Requests { get; } = new List<KeyValuePair<string, Dictionary<string, string>>>();

		public int Port { get; }

		public StandInServer(int port)
		{
			Port = port;
			m_pListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public void Start()
		{
			m_pListener.Start();
			new Thread(Serve) { IsBackground = true, Name = "stand-in server" }.Start();
		}

		public void Dispose()
		{
			try { m_pListener.Close(); } catch (ObjectDisposedException) { }
		}

		void Serve()
		{
			while (m_pListener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = m_pListener.GetContext(); } catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
			}
		}

		void Handle(HttpListenerContext ctx)
		{
			string path = ctx.Request.Url.AbsolutePath;
			byte[] body;
			int status = 200;
			try
			{
				if (path.StartsWith("/api/v1/"))
				{
					string form = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
					body = Encoding.UTF8.GetBytes(Api(path.Substring(8), ParseForm(form)));
				}
				else if (path.StartsWith("/cdn/"))
				{
					body = Cdn(Uri.UnescapeDataString(path.Substring(5)));
					if (body == null) { status = 404; body = Encoding.UTF8.GetBytes("not found"); }
				}
				else
				{
					status = 404;
					body = Encoding.UTF8.GetBytes("not found");
				}
			}
			catch (Exception ex)
			{
				status = 500;
				body = Encoding.UTF8.GetBytes(ex.ToString());
			}
			ctx.Response.StatusCode = status;
			ctx.Response.ContentLength64 = body.Length;
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
		}

		static Dictionary<string, string> ParseForm(string form)
		{
			var d = new Dictionary<string, string>();
			foreach (string pair in form.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				d[k] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return d;
		}

		// ------------------------------------------------------------------ CDN

		byte[] Cdn(string path)
		{
			string cdn = Path.GetFullPath(Path.Combine(m_pRoot, "cdn"));
			string file = Path.GetFullPath(Path.Combine(cdn, path));
			if (!file.StartsWith(cdn + Path.DirectorySeparatorChar)) { return null; }
			if (File.Exists(file)) { return File.ReadAllBytes(file); }
			string folder = file.EndsWith(".zip") ? file.Substring(0, file.Length - 4) : null;
			if (folder == null || !Directory.Exists(folder)) { return null; }
			using (var ms = new MemoryStream())
			{
				using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
				{
					foreach (string f in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
					{
						zip.CreateEntryFromFile(f, Path.GetRelativePath(cdn, f).Replace('\\', '/'));
					}
				}
				return ms.ToArray();
			}
		}

		// ------------------------------------------------------------------ API

		JsonNode Data(string name) { return JsonNode.Parse(File.ReadAllText(Path.Combine(m_pRoot, "data", name + ".json"))); }

		string Api(string api, Dictionary<string, string> form)
		{
			lock (m_pLock)
			{
				Requests.Add(new KeyValuePair<string, Dictionary<string, string>>(api, form));
				JsonObject reply = Answer(api, form);
				return reply.ToJsonString(Json);
			}
		}

		static string Field(Dictionary<string, string> form, string key) { return form.TryGetValue(key, out string v) ? v : null; }

		User FindUser(Dictionary<string, string> form)
		{
			// The game sends the user's id (start_up's user.id) as "uid".
			string uid = Field(form, "uid");
			User u = Users.Values.FirstOrDefault(x => x.Id == uid || x.Uid == uid);
			if (!string.IsNullOrEmpty(uid) && u != null) { return u; }
			u = new User { Id = (++m_sNextUser).ToString(), Uid = string.IsNullOrEmpty(uid) ? NewUid() : uid };
			JsonNode app = Data("start_up")["app"];
			u.Heart = (int)app["heart_default"];
			u.ExtraHeart = (int)app["extra_heart_default"];
			Users[u.Uid] = u;
			return u;
		}

		string NewUid() { return "U" + (100000 + m_sNextUser * 7919 % 900000).ToString(); }

		static int Int(Dictionary<string, string> form, string key, int otherwise)
		{
			return int.TryParse(Field(form, key), out int v) ? v : otherwise;
		}

		JsonObject Answer(string api, Dictionary<string, string> form)
		{
			var ok = new JsonObject { ["status"] = "0" };
			switch (api)
			{
				case "start_up":
					return StartUp(form);
				case "time":
				{
					User u = FindUser(form);
					return new JsonObject
					{
						["status"] = "0",
						["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(),
						["user"] = new JsonObject
						{
							["force_update_heart"] = Options.ForceHeart ? 1 : 0,
							["force_update_extra_heart"] = Options.ForceHeart ? 1 : 0,
							["heart"] = u.Heart,
							["extra_heart"] = u.ExtraHeart,
							["fb_linked"] = u.FacebookId != null ? 1 : 0,
							["fb_logged_in"] = u.FacebookId != null && u.FacebookSignedIn && !Options.FacebookSignedOut ? 1 : 0,
						},
					};
				}
				case "route_update":
				{
					User u = FindUser(form);
					u.Heart = Int(form, "heart", u.Heart);
					u.ExtraHeart = Int(form, "extra_heart", u.ExtraHeart);
					string route = Field(form, "route_id");
					if (route != null)
					{
						u.SelectRouteId = route;
						RouteProgress(u, route, form);
					}
					// Progress reported in an extra scenario makes it the user's (the development
					// tools unlock one this way).
					AddOnce(u.ExtraScenarios, Field(form, "extra_scenario_id"));
					return ok;
				}
				case "user_update":
				{
					User u = FindUser(form);
					u.Heart = Int(form, "heart", u.Heart);
					u.ExtraHeart = Int(form, "ex_heart", u.ExtraHeart);
					return ok;
				}
				case "album_open":
				{
					User u = FindUser(form);
					AddOnce(u.Albums, Field(form, "album_id"));
					return ok;
				}
				case "users_branches":
					return new JsonObject { ["status"] = "0", ["user"] = new JsonObject { ["branch"] = Strings(FindUser(form).Branches) } };
				case "branch_open":
				{
					User u = FindUser(form);
					List<string> list = Field(form, "is_route_branch") == "1" ? u.RouteBranches : u.Branches;
					AddOnce(list, Field(form, "branch_id"));
					return ok;
				}
				case "posts_list":
				{
					User u = FindUser(form);
					var posts = (JsonObject)Data("posts");
					foreach (JsonNode post in (JsonArray)posts["list"]) { post["is_read"] = u.ReadNews.Contains((string)post["id"]) ? 1 : 0; }
					return new JsonObject { ["status"] = "0", ["app"] = new JsonObject { ["news"] = posts } };
				}
				case "users_news":
				{
					User u = FindUser(form);
					AddOnce(u.ReadNews, Field(form, "news_id"));
					return ok;
				}
				case "supports_list":
					return new JsonObject { ["status"] = "0", ["app"] = (JsonObject)Data("supports") };
				case "messages_list":
					return new JsonObject { ["status"] = "0", ["message_data"] = Data("messages") };
				case "presents_list":
				{
					// "presents" comes first: the game reads the reply's first field as the list.
					User u = FindUser(form);
					long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
					var presents = new JsonArray();
					foreach (JsonNode p in (JsonArray)Data("presents")["presents"])
					{
						if (u.ReceivedPresents.Contains((string)p["id"])) { continue; }
						p["available_till"] = (now + 3600 * (long)p["available_hours"]).ToString();
						presents.Add(p.DeepClone());
					}
					return new JsonObject { ["presents"] = presents, ["timestamp"] = now.ToString(), ["status"] = "0" };
				}
				case "presents_receive":
				{
					// "presents" is a list of ids such as "[1,2,]".
					User u = FindUser(form);
					foreach (string id in (Field(form, "presents") ?? string.Empty).Trim('[', ']').Split(',', StringSplitOptions.RemoveEmptyEntries))
					{
						AddOnce(u.ReceivedPresents, id);
					}
					return ok;
				}
				case "chapters_list":
				{
					User u = FindUser(form);
					return new JsonObject { ["status"] = "0", ["route"] = Data("start_up")["route"].DeepClone(), ["user"] = new JsonObject { ["route"] = UserRoutes(u) } };
				}
				case "albums_list":
				{
					User u = FindUser(form);
					JsonNode app = Data("start_up")["app"];
					return new JsonObject
					{
						["status"] = "0",
						["app"] = new JsonObject { ["albums"] = app["albums"].DeepClone(), ["extra_albums"] = app["extra_albums"].DeepClone() },
						["route"] = Data("start_up")["route"].DeepClone(),
						["user"] = new JsonObject { ["album"] = Strings(u.Albums), ["extra_scenarios"] = Strings(u.ExtraScenarios) },
					};
				}
				case "users_disable_app_review":
					return ok;
				case "users_login_facebook":
				{
					// The Facebook id is linked to the first account that signs in with it.
					User u = FindUser(form);
					string facebook = Field(form, "user_id");
					User linked = Users.Values.FirstOrDefault(x => x.FacebookId == facebook);
					if (linked == null)
					{
						u.FacebookId = facebook;
						linked = u;
					}
					linked.FacebookSignedIn = true;
					u.FacebookAccountUid = linked.Uid;
					return new JsonObject { ["status"] = "0", ["user"] = new JsonObject { ["uid"] = linked.Uid } };
				}
				case "users_merge_account":
				{
					// The device takes over the account that its Facebook sign-in is linked to.
					User u = FindUser(form);
					return new JsonObject { ["status"] = "0", ["user"] = new JsonObject { ["uid"] = u.FacebookAccountUid ?? u.Uid } };
				}
				case "users_extras":
					return new JsonObject { ["status"] = "0", ["user"] = new JsonObject { ["extra_scenarios"] = Strings(FindUser(form).ExtraScenarios) } };
				case "users_report_recover_heart":
				case "tutorial_traking":
				case "chapter_select":
				case "user_purchase":
				case "user_purchase_complete":
					FindUser(form);
					return ok;
				default:
					return new JsonObject { ["status"] = "1", ["error"] = "unknown api " + api };
			}
		}

		static void AddOnce(List<string> list, string item)
		{
			if (!string.IsNullOrEmpty(item) && !list.Contains(item)) { list.Add(item); }
		}

		static JsonArray Strings(IEnumerable<string> items) { return new JsonArray(items.Select(s => (JsonNode)s).ToArray()); }

		static JsonArray UserRoutes(User u) { return new JsonArray(u.Routes.Values.Select(r => r.DeepClone()).ToArray()); }

		static void RouteProgress(User u, string route, Dictionary<string, string> form)
		{
			if (!u.Routes.TryGetValue(route, out JsonObject r))
			{
				r = new JsonObject { ["id"] = int.Parse(route), ["route_id"] = route, ["chapter_id"] = "1", ["line"] = "0", ["special_branch"] = "0", ["chapters"] = new JsonArray() };
				u.Routes[route] = r;
			}
			string chapter = Field(form, "chapter_id") ?? "1";
			r["chapter_id"] = chapter;
			r["line"] = Field(form, "line") ?? "0";
			r["special_branch"] = Field(form, "enjoyment") ?? "0";
			var chapters = (JsonArray)r["chapters"];
			JsonNode c = chapters.FirstOrDefault(x => (int)x["id"] == int.Parse(chapter));
			if (c == null)
			{
				c = new JsonObject { ["id"] = int.Parse(chapter), ["max_good_feeling"] = 0 };
				chapters.Add(c);
			}
			int feeling = Int(form, "enjoyment", 0);
			c["scenario_id"] = Int(form, "scenario_id", 1);
			c["line"] = Int(form, "line", 0);
			c["good_feeling"] = feeling;
			c["is_finished"] = Int(form, "is_finished", 0) == 1 || c["is_finished"] != null && (int)c["is_finished"] == 1 ? 1 : 0;
			c["max_good_feeling"] = Math.Max((int)c["max_good_feeling"], feeling);
		}

		JsonObject StartUp(Dictionary<string, string> form)
		{
			if (Options.Mode == "maintenance")
			{
				return new JsonObject { ["status"] = "99", ["maintenance"] = (JsonObject)Data("maintenance") };
			}
			User u = FindUser(form);
			var reply = (JsonObject)Data("start_up");
			if (Options.Mode == "forced_update") { reply["app"]["forced_update_bundle_version_android"] = "99.0.0"; }
			reply["user"] = new JsonObject
			{
				["id"] = u.Id,
				["uid"] = u.Uid,
				["heart"] = u.Heart,
				["extra_heart"] = u.ExtraHeart,
				["select_route_id"] = int.Parse(u.SelectRouteId),
				["route"] = UserRoutes(u),
				["extra_scenarios"] = Strings(u.ExtraScenarios),
				["route_branch"] = Strings(u.RouteBranches),
				["branch"] = Strings(u.Branches),
			};
			return reply;
		}
	}
}
