// Stand-in of the game's web service: plain HTTP on 127.0.0.1, requests arriving with an absolute
// address through http_proxy. canvasless.php is the browser's sign-in page; service.php takes the
// AES-encrypted JSON of MultiplayerManager (field a) and answers the same way. Users come from
// users.json beside the program; their state is kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace GameService
{
	public class User
	{
		public string id, name, username, sess;
		public int lastsalt, wins, winsthislevel, level = 1, attribute_points;
		public int att_jumpheight, att_water_capacity, att_water_pressure, att_build_money, att_refill_speed;
		public int waterbottles, waterbombs, radar, customuniform;
	}

	public class Service
	{
		static readonly string[] Items = { "water_capacity", "water_pressure", "refill_speed", "jumpheight", "build_money" };
		readonly AES aes = new AES("AES_KEY_PLACEHOLDER", "AES_IV_PLACEHOLDER");
		readonly List<User> users;
		readonly Dictionary<string, User> signedIn = new Dictionary<string, User>();
		readonly Random random = new Random();
		int nextUser;
		TcpListener listener;

		public Service(string usersFile)
		{
			users = JsonSerializer.Deserialize<List<User>>(File.ReadAllText(usersFile), new JsonSerializerOptions { IncludeFields = true });
		}

		public User this[string id] { get { lock (users) return users.Find(u => u.id == id); } }

		/// <summary>Listens on 127.0.0.1:port (0 takes a free one) and returns the port.</summary>
		public int Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Task.Run(async () =>
			{
				try
				{
					while (true)
					{
						TcpClient client = await listener.AcceptTcpClientAsync();
						_ = Task.Run(() => Serve(client));
					}
				}
				catch (Exception) { }
			});
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		public void Stop() { listener.Stop(); }

		static string ReadLine(Stream s)
		{
			StringBuilder line = new StringBuilder();
			int b;
			while ((b = s.ReadByte()) >= 0 && b != '\n') if (b != '\r') line.Append((char)b);
			return line.ToString();
		}

		void Serve(TcpClient client)
		{
			using (client)
			{
				NetworkStream stream = client.GetStream();
				string[] request = ReadLine(stream).Split(' ');
				int length = 0;
				for (string header = ReadLine(stream); header.Length > 0; header = ReadLine(stream))
					if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(header.Substring(15).Trim());
				byte[] body = new byte[length];
				for (int read = 0; read < length;) read += stream.Read(body, read, length - read);
				int status = 200;
				string reply;
				try
				{
					Uri url = new Uri(new Uri("http://127.0.0.1/"), request[1]);
					string page = url.AbsolutePath.Substring(url.AbsolutePath.LastIndexOf('/') + 1);
					if (page == "canvasless.php") reply = SignIn(Field(url.Query.TrimStart('?'), "a"));
					else if (page == "service.php" && request[0] == "POST") reply = aes.Encrypt(Answer(Field(Encoding.UTF8.GetString(body), "a")));
					else { status = 404; reply = "Not Found"; }
				}
				catch (Exception e)
				{
					status = 400;
					reply = e.Message;
				}
				byte[] bytes = Encoding.UTF8.GetBytes(reply);
				byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : status == 404 ? " Not Found" : " Bad Request")
					+ "\r\nContent-Type: text/plain\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
				stream.Write(head, 0, head.Length);
				stream.Write(bytes, 0, bytes.Length);
			}
		}

		static string Field(string form, string name)
		{
			foreach (string pair in form.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && WebUtility.UrlDecode(pair.Substring(0, eq)) == name) return WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return string.Empty;
		}

		static string Text(JsonElement json, string name)
		{
			JsonElement v;
			if (!json.TryGetProperty(name, out v)) return string.Empty;
			return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
		}

		/// <summary>The sign-in page: the guid's session becomes the next user of the file's.</summary>
		string SignIn(string encrypted)
		{
			string guid = Text(JsonDocument.Parse(aes.Decrypt(encrypted)).RootElement, "guid");
			lock (users)
			{
				User user = users[nextUser++ % users.Count];
				user.sess = Guid.NewGuid().ToString("N");
				signedIn[guid] = user;
				return "Signed in as " + user.name + ". You can go back to the game.";
			}
		}

		static string Error(int code) { return "{\"error\":" + code + "}"; }

		/// <summary>Adds change to the user's level of an attribute item (water_capacity, ...).</summary>
		static void Raise(User user, string item, int change)
		{
			System.Reflection.FieldInfo field = typeof(User).GetField("att_" + item);
			field.SetValue(user, (int)field.GetValue(user) + change);
		}
		static int Level(User user, string item) { return (int)typeof(User).GetField("att_" + item).GetValue(user); }

		string Answer(string encrypted)
		{
			JsonElement json = JsonDocument.Parse(aes.Decrypt(encrypted)).RootElement;
			string action = Text(json, "action");
			lock (users)
			{
				User user;
				if (action == "4")
				{
					if (!signedIn.TryGetValue(Text(json, "guid"), out user)) return Error(1);
					return JsonSerializer.Serialize(new Dictionary<string, object> { { "error", 0 }, { "id", user.id }, { "sess", user.sess } });
				}
				user = users.Find(u => u.id == Text(json, "id") && u.sess != null && u.sess == Text(json, "sessid"));
				if (user == null) return Error(2);
				if (action == "1" || action == "2" || action == "3")
				{
					int salt;
					if (!int.TryParse(Text(json, "salt"), out salt)) return Error(3);
					if (action == "1")
					{
						user.wins++;
						if (++user.winsthislevel >= user.level + 1)
						{
							user.level++;
							user.winsthislevel = 0;
							user.attribute_points++;
						}
					}
					else if (action == "2")
					{
						string item = Text(json, "item");
						if (Array.IndexOf(Items, item) < 0 || user.attribute_points <= 0) return Error(4);
						Raise(user, item, 1);
						user.attribute_points--;
					}
					else
					{
						User meanie = users.Find(u => u.id == Text(json, "meanie"));
						if (meanie != null)
						{
							string[] owned = Array.FindAll(Items, i => Level(meanie, i) > 0);
							if (owned.Length > 0) Raise(meanie, owned[random.Next(owned.Length)], -1);
						}
					}
					user.lastsalt++;
				}
				else if (action != "0") return Error(5);
				Dictionary<string, object> stats = new Dictionary<string, object> { { "error", 0 } };
				foreach (System.Reflection.FieldInfo f in typeof(User).GetFields())
					if (f.Name != "sess") stats[f.Name] = f.GetValue(user);
				return JsonSerializer.Serialize(stats);
			}
		}
	}

	public static class Program
	{
		public static void Main(string[] args)
		{
			Service service = new Service(Path.Combine(AppContext.BaseDirectory, "users.json"));
			int port = service.Start(args.Length > 0 ? int.Parse(args[0]) : 18080);
			Console.WriteLine("Game service stand-in listening on 127.0.0.1:" + port);
			System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
		}
	}
}
