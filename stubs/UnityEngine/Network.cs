// Stand-in of Unity 4's legacy networking: peers on this machine over loopback TCP. The server
// relays RPCs, keeps buffered RPCs and instantiations for later joiners; the owner of an observed
// NetworkView writes its state each frame. MasterServer's host list is a file in the temp folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine
{
	/// <summary>
	/// Background threads read length-prefixed, type-tagged messages from each socket and queue
	/// them. Pump drains that queue on the frame loop, then sends the state of every owned,
	/// observed view on an active object. On hello the server checks the password and the player
	/// limit, gives out ids, relays RPCs and state, and replays buffered messages to each newcomer.
	/// A client sends everything to the server.
	/// </summary>
	public struct NetworkPlayer
	{
		internal int id;
		internal NetworkPlayer(int id) { this.id = id; }
		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.id == b.id; }
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.id != b.id; }
		public override bool Equals(object o) { return o is NetworkPlayer && ((NetworkPlayer)o).id == id; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return id.ToString(); }
	}

	public enum RPCMode { Server, Others, All, OthersBuffered, AllBuffered }
	public enum NetworkDisconnection { LostConnection, Disconnected }
	public enum NetworkConnectionError { NoError, CreateSocketOrThreadFailure, ConnectionFailed, TooManyConnectedPlayers, InvalidPassword, AlreadyConnectedToServer }
	public struct NetworkMessageInfo { public NetworkPlayer sender; }

	public sealed class BitStream
	{
		internal List<float> values = new List<float>();
		int read;
		public bool isWriting { get; internal set; }
		/// <summary>
		/// Only floats are carried here, and an int passes through a float, so an int above
		/// 16777216 may not come back unchanged; Unity's BitStream also serializes bools, vectors,
		/// quaternions and more.
		/// </summary>
		public void Serialize(ref float v) { if (isWriting) values.Add(v); else if (read < values.Count) v = values[read++]; }
		public void Serialize(ref int v) { float f = v; Serialize(ref f); v = (int)f; }
	}

	public sealed class NetworkView : Behaviour
	{
		internal int id;
		internal NetworkPlayer owner;
		public Component observed;
		internal override void OnAdded() { id = ++Network.sceneViews; owner = new NetworkPlayer(0); }
		public bool isMine { get { return owner == Network.player; } }
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			bool self = mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && Network.isServer);
			if (self) Network.Invoke(this, name, args, Network.player);
			if (Network.peerType != 0 && !(mode == RPCMode.Server && Network.isServer))
				Network.Route(Network.player, id, name, (int)mode, -1, args);
		}
		public void RPC(string name, NetworkPlayer target, params object[] args)
		{
			if (target == Network.player) Network.Invoke(this, name, args, Network.player);
			else if (Network.peerType != 0) Network.Route(Network.player, id, name, -1, target.id, args);
		}
	}

	public sealed class HostData
	{
		public string gameType, gameName, comment;
		public bool passwordProtected;
		public int connectedPlayers, playerLimit, port;
		public string[] ip;
	}

	public static class Network
	{
		sealed class Peer
		{
			public TcpClient tcp;
			public BinaryWriter writer;
			public int id;
			public bool welcomed;
		}

		internal static int peerType; // 0 none, 1 server, 2 client
		internal static int sceneViews;
		static int instantiated;
		static NetworkPlayer me;
		static TcpListener listener;
		static List<Peer> peers = new List<Peer>();
		static ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
		static List<object[]> buffer = new List<object[]>();
		static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static int nextPlayer;
		static int port;
		static HostData registered;

		public static string incomingPassword;
		public static int maxConnections;
		public static NetworkPlayer player { get { return me; } }
		public static bool isServer { get { return peerType == 1; } }
		public static bool isClient { get { return peerType == 2; } }

		static Network() { Engine.AfterFrame += Pump; }

		/// <summary>Network.Instantiate finds the prefab by its name on every peer.</summary>
		public static void RegisterPrefab(GameObject prefab) { prefabs[prefab.name] = prefab; }

		internal static void Reset()
		{
			Close();
			sceneViews = 0;
			instantiated = 0;
			Action ignored;
			while (inbox.TryDequeue(out ignored)) { }
		}

		static void Close()
		{
			if (listener != null) listener.Stop();
			listener = null;
			foreach (Peer p in peers.ToArray()) p.tcp.Close();
			peers.Clear();
			buffer.Clear();
			if (peerType != 0) Interlocked.Decrement(ref Engine.waitingOnIO);
			peerType = 0;
			me = new NetworkPlayer(0);
			if (registered != null) MasterServer.Unregister(registered);
			registered = null;
		}

		/// <summary>
		/// Listens on loopback only, and useNat is ignored.
		/// </summary>
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			Close();
			maxConnections = connections;
			port = listenPort;
			try
			{
				listener = new TcpListener(IPAddress.Loopback, listenPort);
				listener.Start();
			}
			catch (SocketException)
			{
				listener = null;
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			peerType = 1;
			Interlocked.Increment(ref Engine.waitingOnIO);
			nextPlayer = 1;
			me = new NetworkPlayer(0);
			TcpListener l = listener;
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						TcpClient tcp = l.AcceptTcpClient();
						inbox.Enqueue(() => Accept(tcp));
					}
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
			Engine.Broadcast("OnServerInitialized");
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(string ip, int remotePort) { return Connect(ip, remotePort, string.Empty); }
		public static NetworkConnectionError Connect(HostData host) { return Connect(host.ip[0], host.port, string.Empty); }
		public static NetworkConnectionError Connect(HostData host, string password) { return Connect(host.ip[0], host.port, password); }
		public static NetworkConnectionError Connect(string ip, int remotePort, string password)
		{
			if (peerType != 0) return NetworkConnectionError.AlreadyConnectedToServer;
			TcpClient tcp = new TcpClient();
			try { tcp.Connect(ip, remotePort); }
			catch (Exception)
			{
				Engine.Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
				return NetworkConnectionError.ConnectionFailed;
			}
			peerType = 2;
			Interlocked.Increment(ref Engine.waitingOnIO);
			Peer server = Start(tcp, 0);
			Send(server, "hello", password ?? string.Empty);
			return NetworkConnectionError.NoError;
		}

		public static void Disconnect()
		{
			if (peerType == 0) return;
			Close();
			Engine.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
		}

		/// <summary>
		/// Unlike Unity, the prefab must first be given to RegisterPrefab on every peer because it
		/// is looked up by name, and group is ignored.
		/// </summary>
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			int id = (me.id + 1) * 100000 + ++instantiated;
			object[] message = { "inst", me.id, id, prefab.name, position, rotation };
			GameObject copy = Spawn(prefab.name, me.id, id, position, rotation);
			Forward(message, me.id, true);
			return copy;
		}

		static GameObject Spawn(string prefabName, int owner, int id, Vector3 position, Quaternion rotation)
		{
			GameObject copy = (GameObject)Object.Instantiate(prefabs[prefabName], position, rotation);
			int n = 0;
			foreach (Component c in copy.GetComponentsInTree())
				if (c is NetworkView) { ((NetworkView)c).id = id + 1000 * n++; ((NetworkView)c).owner = new NetworkPlayer(owner); }
			return copy;
		}

		static NetworkView View(int id)
		{
			foreach (GameObject go in Engine.objects.ToArray())
				foreach (Component c in go.components)
					if (c is NetworkView && ((NetworkView)c).id == id && !c.destroyed) return (NetworkView)c;
			return null;
		}

		/// <summary>Runs the RPC; a method with one more parameter, a NetworkMessageInfo, gets the sender in it.</summary>
		internal static void Invoke(NetworkView view, string name, object[] args, NetworkPlayer sender)
		{
			object[] withInfo = new object[args.Length + 1];
			args.CopyTo(withInfo, 0);
			withInfo[args.Length] = new NetworkMessageInfo { sender = sender };
			foreach (Component c in view.gameObject.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed && (Engine.Send(c, name, args) || Engine.Send(c, name, withInfo))) return;
		}

		/// <summary>An RPC leaving this peer, or arriving at the server: run where it is meant, pass it on.</summary>
		internal static void Route(NetworkPlayer from, int view, string name, int mode, int target, object[] args)
		{
			object[] message = new object[6 + args.Length];
			message[0] = "rpc"; message[1] = from.id; message[2] = view; message[3] = name; message[4] = mode; message[5] = target;
			Array.Copy(args, 0, message, 6, args.Length);
			if (isClient) { Send(peers[0], message); return; }
			bool buffered = mode == (int)RPCMode.AllBuffered || mode == (int)RPCMode.OthersBuffered;
			if (target >= 0)
			{
				foreach (Peer p in peers) if (p.id == target && p.welcomed) Send(p, message);
			}
			else if (mode != (int)RPCMode.Server) Forward(message, from.id, buffered);
		}

		static void Forward(object[] message, int from, bool buffered)
		{
			if (isClient) { Send(peers[0], message); return; }
			if (buffered) buffer.Add(message);
			foreach (Peer p in peers.ToArray()) if (p.welcomed && p.id != from) Send(p, message);
		}

		static void Receive(Peer peer, object[] m)
		{
			string kind = (string)m[0];
			if (kind == "hello")
			{
				string wanted = string.IsNullOrEmpty(incomingPassword) ? string.Empty : incomingPassword;
				if (wanted != (string)m[1]) { Refuse(peer, (int)NetworkConnectionError.InvalidPassword); return; }
				int count = 0;
				foreach (Peer p in peers) if (p.welcomed) count++;
				if (count >= maxConnections) { Refuse(peer, (int)NetworkConnectionError.TooManyConnectedPlayers); return; }
				peer.welcomed = true;
				peer.id = nextPlayer++;
				Send(peer, "welcome", peer.id);
				MasterServer.Update(registered);
				Engine.Broadcast("OnPlayerConnected", new NetworkPlayer(peer.id));
				foreach (object[] b in buffer.ToArray()) Send(peer, b);
			}
			else if (kind == "welcome")
			{
				me = new NetworkPlayer((int)m[1]);
				peer.welcomed = true;
				Engine.Broadcast("OnConnectedToServer");
			}
			else if (kind == "refuse")
			{
				Close();
				Engine.Broadcast("OnFailedToConnect", (NetworkConnectionError)(int)m[1]);
			}
			else if (kind == "inst")
			{
				if (isServer) Forward(m, peer.id, true);
				Spawn((string)m[3], (int)m[1], (int)m[2], (Vector3)m[4], (Quaternion)m[5]);
			}
			else if (kind == "rpc")
			{
				object[] args = new object[m.Length - 6];
				Array.Copy(m, 6, args, 0, args.Length);
				int mode = (int)m[4], target = (int)m[5];
				// The server knows a client's messages by their connection, not by what they claim.
				NetworkPlayer from = new NetworkPlayer(isServer ? peer.id : (int)m[1]);
				bool here = isClient || target == me.id || (target < 0 && mode != (int)RPCMode.Others && mode != (int)RPCMode.OthersBuffered)
					|| (target < 0 && isServer);
				if (isServer) Route(from, (int)m[2], (string)m[3], mode, target, args);
				NetworkView view = View((int)m[2]);
				if (here && view != null) Invoke(view, (string)m[3], args, from);
			}
			else if (kind == "state")
			{
				if (isServer) Forward(m, peer.id, false);
				NetworkView view = View((int)m[1]);
				if (view == null || view.observed == null || view.isMine) return;
				BitStream s = new BitStream { isWriting = false };
				for (int i = 2; i < m.Length; i++) s.values.Add((float)m[i]);
				Engine.Send(view.observed, "OnSerializeNetworkView", s, new NetworkMessageInfo { sender = view.owner });
			}
		}

		static void Refuse(Peer peer, int reason)
		{
			Send(peer, "refuse", reason);
			peers.Remove(peer);
			peer.tcp.Close();
		}

		static void Lost(Peer peer)
		{
			if (!peers.Contains(peer)) return;
			peers.Remove(peer);
			if (isServer)
			{
				if (!peer.welcomed) return;
				MasterServer.Update(registered);
				Engine.Broadcast("OnPlayerDisconnected", new NetworkPlayer(peer.id));
			}
			else if (isClient)
			{
				Close();
				Engine.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
			}
		}

		static void Accept(TcpClient tcp)
		{
			if (!isServer) { tcp.Close(); return; }
			Start(tcp, -1);
		}

		static Peer Start(TcpClient tcp, int id)
		{
			Peer peer = new Peer { tcp = tcp, id = id, writer = new BinaryWriter(tcp.GetStream()) };
			peers.Add(peer);
			new Thread(() =>
			{
				BinaryReader reader = new BinaryReader(tcp.GetStream());
				try
				{
					while (true)
					{
						object[] m = Read(reader);
						inbox.Enqueue(() => { if (peers.Contains(peer)) Receive(peer, m); });
					}
				}
				catch (Exception) { inbox.Enqueue(() => Lost(peer)); }
			}) { IsBackground = true }.Start();
			return peer;
		}

		/// <summary>Each frame: messages that arrived, then the state of the views this peer owns.</summary>
		static void Pump()
		{
			Action a;
			while (inbox.TryDequeue(out a)) a();
			if (peerType == 0) return;
			foreach (GameObject go in Engine.objects.ToArray())
				foreach (Component c in go.components.ToArray())
				{
					NetworkView view = c as NetworkView;
					if (view == null || view.observed == null || !view.isMine || !go.activeInHierarchy) continue;
					BitStream s = new BitStream { isWriting = true };
					Engine.Send(view.observed, "OnSerializeNetworkView", s, new NetworkMessageInfo { sender = me });
					object[] message = new object[2 + s.values.Count];
					message[0] = "state"; message[1] = view.id;
					for (int i = 0; i < s.values.Count; i++) message[2 + i] = s.values[i];
					Forward(message, me.id, false);
				}
		}

		static void Send(Peer peer, params object[] message)
		{
			try
			{
				BinaryWriter w = peer.writer;
				w.Write(message.Length);
				foreach (object o in message)
				{
					if (o is string) { w.Write('s'); w.Write((string)o); }
					else if (o is int) { w.Write('i'); w.Write((int)o); }
					else if (o is bool) { w.Write('b'); w.Write((bool)o); }
					else if (o is float) { w.Write('f'); w.Write((float)o); }
					else if (o is Vector3) { Vector3 v = (Vector3)o; w.Write('v'); w.Write(v.x); w.Write(v.y); w.Write(v.z); }
					else if (o is Quaternion) { Quaternion q = (Quaternion)o; w.Write('q'); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); }
					else if (o is NetworkPlayer) { w.Write('p'); w.Write(((NetworkPlayer)o).id); }
					else throw new ArgumentException("RPC argument of type " + o.GetType() + " cannot be sent");
				}
				w.Flush();
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			catch (InvalidOperationException) { }
		}

		static object[] Read(BinaryReader r)
		{
			object[] m = new object[r.ReadInt32()];
			for (int i = 0; i < m.Length; i++)
			{
				switch (r.ReadChar())
				{
					case 's': m[i] = r.ReadString(); break;
					case 'i': m[i] = r.ReadInt32(); break;
					case 'b': m[i] = r.ReadBoolean(); break;
					case 'f': m[i] = r.ReadSingle(); break;
					case 'v': m[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); break;
					case 'q': m[i] = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); break;
					default: m[i] = new NetworkPlayer(r.ReadInt32()); break;
				}
			}
			return m;
		}

		internal static HostData Host(string type, string name, string comment)
		{
			int connected = 1;
			foreach (Peer p in peers) if (p.welcomed) connected++;
			return registered = new HostData
			{
				gameType = type, gameName = name, comment = comment, passwordProtected = !string.IsNullOrEmpty(incomingPassword),
				connectedPlayers = connected, playerLimit = maxConnections + 1, ip = new[] { "127.0.0.1" }, port = port
			};
		}
	}

	/// <summary>The host list is a file in the system temp folder that every process here reads.</summary>
	public static class MasterServer
	{
		static HostData[] polled = new HostData[0];
		static string FilePath { get { return Path.Combine(Path.GetTempPath(), "unity-stand-in-master-server.txt"); } }

		public static void RegisterHost(string gameType, string gameName, string comment)
		{
			if (!Network.isServer) return;
			Update(Network.Host(gameType, gameName, comment));
		}
		internal static void Update(HostData host)
		{
			if (host == null) return;
			HostData fresh = Network.Host(host.gameType, host.gameName, host.comment);
			Write(fresh, false);
		}
		internal static void Unregister(HostData host) { Write(host, true); }

		static void Write(HostData host, bool remove)
		{
			using (Mutex lockFile = new Mutex(false, "unity-stand-in-master-server"))
			{
				lockFile.WaitOne();
				try
				{
					List<string> lines = new List<string>();
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath))
							if (!line.StartsWith(host.port + "\t")) lines.Add(line);
					if (!remove)
						lines.Add(string.Join("\t", host.port, Process.GetCurrentProcess().Id, host.gameType, host.passwordProtected,
							host.connectedPlayers, host.playerLimit, host.comment, host.gameName));
					File.WriteAllLines(FilePath, lines);
				}
				finally { lockFile.ReleaseMutex(); }
			}
		}

		public static void RequestHostList(string gameType)
		{
			List<HostData> list = new List<HostData>();
			if (File.Exists(FilePath))
				foreach (string line in File.ReadAllLines(FilePath))
				{
					string[] f = line.Split('\t');
					if (f.Length < 8 || f[2] != gameType || !Alive(int.Parse(f[1]))) continue;
					list.Add(new HostData
					{
						port = int.Parse(f[0]), gameType = f[2], passwordProtected = bool.Parse(f[3]), connectedPlayers = int.Parse(f[4]),
						playerLimit = int.Parse(f[5]), comment = f[6], gameName = f[7], ip = new[] { "127.0.0.1" }
					});
				}
			polled = list.ToArray();
		}
		static bool Alive(int pid)
		{
			try { return !Process.GetProcessById(pid).HasExited; }
			catch (ArgumentException) { return false; }
		}
		public static HostData[] PollHostList() { return polled; }
	}
}
