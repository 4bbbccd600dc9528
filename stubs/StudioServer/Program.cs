// Stand-in for the studio's servers (the time server and the game data, cloud save, social sync,
// clear progress and in-app purchase services) on one address of this machine. It answers on the
// routes and in the shapes that the game's request classes use, keeps what it is sent (in memory,
// for as long as it runs) and answers from that:
//   HEAD /                                       the time, in the Date header
//   POST /api/v1/gamedata/VERSION/OS/OSVER       the game data table of the file given on the command
//                                                line (read at each request), for the request's id
//   POST /api/v1/savegame/VERSION/save           keeps the player's cloud save (gzip JSON body)
//   POST /api/v1/savegame/VERSION/load           the player's cloud save, or none
//   POST /api/v1/social/VERSION                  keeps the player's profile and location scores;
//                                                answers with the other players it holds as friends
//   POST /api/v1/clearprogress/VERSION/savegame  drops the player's save, progress and scores
//   GET  /api/v1/iap/VERSION/STORE/products      the catalogue in Products.json beside the program
//   POST /api/v1/iap/VERSION/STORE/validate      every receipt is invalid: billing here answers unpaid
// A player is found by the user id it was given, else by a social network id, else by the device id.
// usage: dotnet run --project stubs/StudioServer -- [--port PORT] [GAMEDATA]
//   (PORT 5080, GAMEDATA src/Resources/GameData.json); then GAME_SERVER=127.0.0.1:PORT for the game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StudioServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 5080;
			string gameDataFile = Path.Combine("src", "Resources", "GameData.json");
			for (int i = 0; i < args.Length; ++i)
			{
				if (args[i] == "--port" && i + 1 < args.Length)
				{
					port = int.Parse(args[++i], CultureInfo.InvariantCulture);
				}
				else
				{
					gameDataFile = args[i];
				}
			}
			using (Server server = Server.Start(port, gameDataFile))
			{
				Console.WriteLine("Studio server stand-in on " + server.Address + " (game data " + Path.GetFullPath(gameDataFile) + "); GAME_SERVER=" + server.Address);
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}

	/// <summary>One running stand-in on 127.0.0.1:port.</summary>
	public sealed class Server : IDisposable
	{
		// A player as the services know it: ids, cloud save and social profile.
		private sealed class Player
		{
			public Guid UserId = Guid.NewGuid();
			public string DeviceId;
			public readonly Dictionary<string, string> SocialIds = new Dictionary<string, string>();
			public string SaveData;
			public JObject Profile;
		}

		private static readonly string[] SocialIdNames = { "FacebookId", "TwitterId", "GooglePlusId", "GameCenterId", "GameCircleId" };

		private readonly HttpListener m_listener = new HttpListener();
		private readonly string m_gameDataFile;
		private readonly List<Player> m_players = new List<Player>();
		public readonly string Address;

		/// <summary>Each request's method and path, in the order they came.</summary>
		public readonly List<string> Requests = new List<string>();

		private Server(int port, string gameDataFile)
		{
			m_gameDataFile = gameDataFile;
			Address = "127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture);
			m_listener.Prefixes.Add("http://" + Address + "/");
			m_listener.Start();
			new Thread(Serve) { IsBackground = true, Name = "StudioServer" }.Start();
		}

		public static Server Start(int port, string gameDataFile)
		{
			return new Server(port, gameDataFile);
		}

		public void Dispose()
		{
			m_listener.Close();
		}

		private void Serve()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = m_listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception exception)
				{
					// A request that fails, or one cut off as the server stops, gets no answer.
					Console.WriteLine("StudioServer: " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + ": " + exception.Message);
					try
					{
						context.Response.Abort();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void Answer(HttpListenerContext context)
		{
			string method = context.Request.HttpMethod;
			string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
			Console.WriteLine("StudioServer: " + method + " " + context.Request.Url.AbsolutePath);
			if (path.Length == 1 && path[0].Length == 0)
			{
				context.Response.Headers["Date"] = DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture);
				Reply(context, 200, method == "HEAD" ? null : string.Empty);
				return;
			}
			if (path.Length < 4 || path[0] != "api" || path[1] != "v1")
			{
				Reply(context, 404, null);
				return;
			}
			JObject request = method == "POST" ? ReadBody(context.Request) : null;
			JObject answer = null;
			string service = path[2];
			string action = path[path.Length - 1];
			lock (m_players)
			{
				if (service == "gamedata" && path.Length == 6)
				{
					answer = GameData(request);
				}
				else if (service == "savegame" && action == "save")
				{
					answer = SaveGame(request);
				}
				else if (service == "savegame" && action == "load")
				{
					answer = LoadGame(request);
				}
				else if (service == "social" && path.Length == 4)
				{
					answer = Sync(request);
				}
				else if (service == "clearprogress" && action == "savegame")
				{
					answer = ClearProgress(request);
				}
				else if (service == "iap" && action == "products")
				{
					answer = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Products.json")));
				}
				else if (service == "iap" && action == "validate")
				{
					answer = new JObject { ["RequestId"] = request["RequestId"], ["ProductId"] = request["ProductId"], ["IsValid"] = false };
				}
			}
			Reply(context, answer == null ? 404 : 200, answer == null ? null : answer.ToString(Formatting.None));
		}

		private JObject GameData(JObject request)
		{
			return new JObject
			{
				["RequestId"] = request["RequestId"],
				["Filename"] = Path.GetFileName(m_gameDataFile),
				["Data"] = File.ReadAllText(m_gameDataFile),
				["DataType"] = "JSON",
			};
		}

		private JObject SaveGame(JObject request)
		{
			Player player = Find(request, (Guid)request["UserId"]) ?? Add(request);
			Remember(player, request);
			player.SaveData = (string)request["SaveData"];
			return new JObject { ["RequestId"] = request["RequestId"], ["UserId"] = player.UserId, ["HasSaved"] = true, ["SavedAsUserId"] = (Guid)request["UserId"] == player.UserId };
		}

		private JObject LoadGame(JObject request)
		{
			Player player = Find(request, Guid.Empty);
			return new JObject { ["RequestId"] = request["RequestId"], ["UserId"] = player != null ? player.UserId : Guid.Empty, ["Data"] = player != null ? player.SaveData : null };
		}

		private JObject Sync(JObject request)
		{
			JObject profile = (JObject)request["SocialData"]["PlayerProfile"];
			Guid sentUserId = (Guid)profile["UserId"];
			Player found = Find(profile, sentUserId, (string)request["DeviceId"]);
			Player player = found ?? Add(request);
			player.DeviceId = (string)request["DeviceId"];
			Remember(player, profile);
			// The location scores are kept, each at its highest.
			JArray scores = player.Profile != null ? (JArray)player.Profile["LocationStates"] : new JArray();
			foreach (JObject sent in ((JArray)profile["LocationStates"] ?? new JArray()).Cast<JObject>())
			{
				JObject kept = scores.Cast<JObject>().FirstOrDefault(score => (string)score["LocationName"] == (string)sent["LocationName"]);
				if (kept == null)
				{
					scores.Add(sent);
				}
				else if ((int)sent["HighScore"] > (int)kept["HighScore"])
				{
					kept.Replace(sent);
				}
			}
			profile["UserId"] = player.UserId;
			profile["LocationStates"] = scores;
			player.Profile = profile;

			JArray friends = new JArray();
			foreach (Player other in m_players.Where(other => other != player && other.Profile != null))
			{
				friends.Add(other.Profile.DeepClone());
			}
			return new JObject
			{
				["RequestId"] = request["RequestId"],
				["UserId"] = player.UserId,
				["HasMergedUserIds"] = found != null && sentUserId != Guid.Empty && found.UserId != sentUserId,
				["SocialData"] = new JObject { ["PlayerProfile"] = profile, ["Friends"] = friends },
			};
		}

		private JObject ClearProgress(JObject request)
		{
			Player player = Find(request, (Guid)request["UserId"]);
			bool deleteSave = player != null && player.SaveData != null && ((bool)request["DeleteDeviceIdFile"] || (bool)request["DeleteUserIdFile"]);
			bool clearProgress = player != null && player.Profile != null && (bool)request["ClearDbProgress"];
			bool clearScores = player != null && player.Profile != null && (bool)request["ClearDbHighScores"];
			if (deleteSave)
			{
				player.SaveData = null;
			}
			if (clearProgress)
			{
				player.Profile["LastUnlockedLocation"] = null;
			}
			if (clearScores)
			{
				player.Profile["LocationStates"] = new JArray();
			}
			return new JObject
			{
				["RequestId"] = request["RequestId"],
				["UserId"] = player != null ? player.UserId : Guid.Empty,
				["HasUserIdChanged"] = player != null && player.UserId != (Guid)request["UserId"],
				["HasDeletedDeviceIdFile"] = deleteSave && (bool)request["DeleteDeviceIdFile"],
				["HasDeletedUserIdFile"] = deleteSave && (bool)request["DeleteUserIdFile"],
				["HasDeletedDbProgress"] = clearProgress,
				["HasClearedDbHighScores"] = clearScores,
			};
		}

		// The player with the user id, else one with a social id of the request, else the device's.
		private Player Find(JObject ids, Guid userId, string deviceId = null)
		{
			deviceId = deviceId ?? (string)ids["DeviceId"];
			return m_players.FirstOrDefault(player => userId != Guid.Empty && player.UserId == userId)
				?? m_players.FirstOrDefault(player => SocialIdNames.Any(name => !string.IsNullOrEmpty((string)ids[name]) && player.SocialIds.ContainsKey(name) && player.SocialIds[name] == (string)ids[name]))
				?? m_players.FirstOrDefault(player => !string.IsNullOrEmpty(deviceId) && player.DeviceId == deviceId);
		}

		private Player Add(JObject request)
		{
			Player player = new Player { DeviceId = (string)request["DeviceId"] };
			m_players.Add(player);
			return player;
		}

		private static void Remember(Player player, JObject ids)
		{
			foreach (string name in SocialIdNames.Where(name => !string.IsNullOrEmpty((string)ids[name])))
			{
				player.SocialIds[name] = (string)ids[name];
			}
		}

		private static JObject ReadBody(HttpListenerRequest request)
		{
			Stream body = request.InputStream;
			if (string.Equals(request.Headers["Content-Encoding"], "gzip", StringComparison.OrdinalIgnoreCase))
			{
				body = new GZipStream(body, CompressionMode.Decompress);
			}
			using (StreamReader reader = new StreamReader(body, Encoding.UTF8))
			{
				return JObject.Parse(reader.ReadToEnd());
			}
		}

		private void Reply(HttpListenerContext context, int status, string body)
		{
			lock (Requests)
			{
				Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
			}
			context.Response.StatusCode = status;
			if (body != null)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				context.Response.ContentType = "application/json; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			}
			context.Response.Close();
		}
	}
}
