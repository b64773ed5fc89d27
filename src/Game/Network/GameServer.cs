/*
 * Connects to a match server over two channels, TCP for the handshake and reliable traffic and UDP
 * for datagrams. Connect opens TCP. The first packet with id 0 is a JSON handshake that InitPacket
 * parses: an error response disconnects and shows a popup, while a Connect response stores the UDP
 * port. TryUdpConnect therefore needs that handshake to have run first, since it reuses the stored
 * host with that port. Every other packet, from either channel, goes to the level controller's
 * ExecuteCmd, tagged with its transport. Update drains queued events of the TCP connection only.
 */
using System;
using System.Net.Sockets;
using Game.Managers;
using Game.Match;
using Game.Network.RuntimeData;
using Game.Network.SerializableData;
using Game.UI;
using Garmerel.Network;
using Garmerel.Utils;
using UnityEngine;
using Utils.Delegates.Shared;

namespace Game.Network
{
	public class GameServer
	{
		/// <summary>
		/// Raised after splash 801, shown by Connect, has been hidden.
		/// </summary>
		public VoidDelegate onConnect;

		public VoidDelegate onDisconnect;

		/// <summary>
		/// The constructor sets big-endian, but NetGameConnection's header methods reset
		/// LittleEndian for each packet according to its id.
		/// </summary>
		private readonly NetGameConnection _tcpConnection;

		private readonly NetGameConnection _udpConnection;

		private string _host;

		private int _tcpPort;

		/// <summary>
		/// Stays 0 until InitPacketHandle reads the port from the server's connect response.
		/// </summary>
		private int _udpPort;

		public GameServer()
		{
			_tcpConnection = new NetGameConnection(ProtocolType.Tcp);
			_tcpConnection.LittleEndian = false;
			_tcpConnection.OnConnect += OnTcpConnected;
			_tcpConnection.OnDisconnect += OnTcpDisconnected;
			_tcpConnection.OnError += OnTcpError;
			_tcpConnection.OnPacket += OnTcpPacket;
			_udpConnection = new NetGameConnection(ProtocolType.Udp);
			_udpConnection.LittleEndian = true;
			_udpConnection.OnConnect += OnUdpConnected;
			_udpConnection.OnDisconnect += OnUdpDisconnected;
			_udpConnection.OnError += OnUdpError;
			_udpConnection.OnPacket += OnUdpPacket;
		}

		/// <summary>
		/// The TCP handlers run only when this is called, so it must be driven regularly, for
		/// example once per frame.
		/// </summary>
		public void Update()
		{
			_tcpConnection.InvokeEvents();
		}

		private void OnTcpConnected()
		{
			Debug.Log("Game. Tcp connected.");
			Singleton<SplashPanelManager>.Instance.HideImmediately(801);
			if (onConnect != null)
			{
				onConnect();
			}
		}

		private void OnTcpDisconnected()
		{
			Debug.Log("Game. Tcp disconnected.");
			Singleton<SplashPanelManager>.Instance.HideImmediately(103);
			if (onDisconnect != null)
			{
				onDisconnect();
			}
			// Only the "unknown" exit reason, which OnTcpError sets, sends the client back to the
			// menu scene. Any other reason leaves the current state alone.
			switch (Singleton<NetworkClientManager>.Instance.exitReason)
			{
			case "unknown":
				Singleton<GameThreadManager>.Instance.ChangeState("MenuScene", true);
				break;
			}
		}

		private void OnTcpError(Exception exception)
		{
			Debug.LogWarning("Handle game server exception : " + exception);
			// The reason is set before Disconnect, so a disconnect callback raised by it takes the
			// menu-return branch in OnTcpDisconnected.
			Singleton<NetworkClientManager>.Instance.exitReason = "unknown";
			Disconnect();
		}

		private void OnTcpPacket(NetPacket packet)
		{
			// Id 0 is kept for the JSON handshake. All other ids are game commands.
			if (packet.Id == 0)
			{
				InitPacket(packet);
			}
			else
			{
				FastSingleton<GMatch>.Instance.levelController.ExecuteCmd(packet, EPacketType.Tcp);
			}
		}

		private void OnUdpConnected()
		{
			Debug.Log("Game. Udp connected.");
			// The cast to byte keeps only the low eight bits, so a player id of 300 would be sent
			// as 44.
			GPUdpInit value = new GPUdpInit
			{
				id = (byte)FastSingleton<GMatch>.Instance.levelController._localPlayerId
			};
			_udpConnection.Send(value.ToPacket());
		}

		private void OnUdpDisconnected()
		{
			Debug.Log("Game. Tcp disconnected.");
		}

		private void OnUdpError(Exception exception)
		{
			Debug.LogError(exception);
		}

		private void OnUdpPacket(NetPacket packet)
		{
			FastSingleton<GMatch>.Instance.levelController.ExecuteCmd(packet, EPacketType.Udp);
		}

		public void Connect(string host, int port)
		{
			// The splash stays up until OnTcpConnected hides id 801.
			Singleton<SplashPanelManager>.Instance.ShowInfinitely(801, RemoteMutableData.localeData.response.locale.gameServerLoader);
			Debug.Log("Game. Connect.");
			// Kept so that TryUdpConnect can reach the same host.
			_host = host;
			_tcpPort = port;
			_tcpConnection.Connect(host, port);
		}

		public void TryUdpConnect()
		{
			Debug.Log("Game. Try udp connected");
			// This needs _udpPort from the handshake. Before it arrives the port is still 0.
			_udpConnection.Connect(_host, _udpPort);
		}

		public void Send(NetPacket packet)
		{
			// Outgoing packets always go over TCP; the UDP channel sends only its init packet.
			_tcpConnection.Send(packet);
		}

		public void Disconnect()
		{
			_tcpConnection.Disconnect();
			_udpConnection.Disconnect();
		}

		private void InitPacket(NetPacket packet)
		{
			string text = packet.ReadString(0);
			MasterErrorData<ErrorResponse> masterErrorData = JsonUtility.FromJson<MasterErrorData<ErrorResponse>>(text);
			// A default ErrorResponse means the JSON had no error object, so any filled error
			// field counts as a failure.
			if (!masterErrorData.error.Equals(default(ErrorResponse)))
			{
				Debug.Log("Error json : " + text);
				// This disconnects through the manager's GameServer reference rather than through
				// this instance directly.
				Singleton<NetworkClientManager>.Instance.GameServer.Disconnect();
				AlertPopup alertPopup = (AlertPopup)Singleton<UIManager>.Instance.Init("AlertPopup", "Canvas");
				string title = "Error";
				string message = "Unknown error";
				EServerApi requestId = (EServerApi)masterErrorData.requestId;
				if (requestId == EServerApi.Join)
				{
					message = RemoteMutableData.localeData.response.locale.joinToGameError;
					title = RemoteMutableData.localeData.response.locale.errorPopupTitle;
				}
				alertPopup.Load(title, message);
				Singleton<UIManager>.Instance.PopupNavigationController.Push(alertPopup, true);
			}
			else
			{
				MasterCommonData masterCommonData = JsonUtility.FromJson<MasterCommonData>(text);
				Debug.Log("Game Server Packet received : " + text);
				switch ((EServerApi)masterCommonData.requestId)
				{
				case EServerApi.Connect:
					InitPacketHandle(text);
					break;
				default:
					Debug.Log("Game Server first packet error");
					break;
				}
				// Hides the splash whose id equals the response's requestId.
				Singleton<SplashPanelManager>.Instance.HideImmediately(masterCommonData.requestId);
			}
			// The packet goes back to the pool on both branches, so it must not be used once this
			// method returns.
			NetPool.Instance.ReleasePacket(packet);
		}

		private void InitPacketHandle(string json)
		{
			Debug.Log("GameServer Init Packet");
			MasterResponseData<ConnectResponse> masterResponseData = JsonUtility.FromJson<MasterResponseData<ConnectResponse>>(json);
			_udpPort = masterResponseData.response.udp;
		}

		/// <summary>
		/// Returned packets are set to little-endian, the same byte order the TCP header uses for
		/// packets with a non-zero id.
		/// </summary>
		public static NetPacket CreatePacket()
		{
			NetPacket netPacket = NetPool.Instance.CreatePacket();
			netPacket.LittleEndian = true;
			return netPacket;
		}
	}
}
