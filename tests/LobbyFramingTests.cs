using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Game.Network;
using Garmerel.Network;
using UnityEngine;
using Xunit;

public class LobbyFramingTests
{
	// A lobby request goes out as header 541 (int16), the body length (int32, big-endian) and the
	// UTF-8 JSON that LobbyRequestBuilder writes; a framed reply comes back as one packet.
	[Fact]
	public void LobbyRequestIsFramedAndReplyIsReadBack()
	{
		EngineHost.Reset();
		new GameObject("NetPool").AddComponent<NetPool>();
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		var connection = new NetLobbyConnection(ProtocolType.Tcp) { LittleEndian = false };
		bool connected = false, disconnected = false;
		string reply = null;
		connection.OnConnect += () => connected = true;
		connection.OnDisconnect += () => disconnected = true;
		connection.OnPacket += packet => reply = packet.ReadString();
		connection.Connect("localhost", port);
		using var server = listener.AcceptTcpClient();
		Pump(connection, () => connected);

		connection.Send(new LobbyRequestBuilder().API(EServerApi.Library).ConvertToNetPacket());
		var stream = server.GetStream();
		byte[] header = ReadExactly(stream, 6);
		Assert.Equal(541, (header[0] << 8) | header[1]);
		int length = (header[2] << 24) | (header[3] << 16) | (header[4] << 8) | header[5];
		string json = Encoding.UTF8.GetString(ReadExactly(stream, length));
		Assert.Contains("\"api\":\"lib\"", json);
		Assert.Contains("\"requestId\":104", json);

		byte[] body = Encoding.UTF8.GetBytes("{\"requestId\":104}");
		byte[] frame = new byte[6 + body.Length];
		frame[0] = 541 >> 8; frame[1] = 541 & 0xff;
		frame[2] = (byte)(body.Length >> 24); frame[3] = (byte)(body.Length >> 16);
		frame[4] = (byte)(body.Length >> 8); frame[5] = (byte)body.Length;
		body.CopyTo(frame, 6);
		stream.Write(frame, 0, frame.Length);
		Pump(connection, () => reply != null);
		Assert.Equal("{\"requestId\":104}", reply);
		// The byte order set on the connection is the one its headers go out in.
		connection.LittleEndian = true;
		connection.Send(new LobbyRequestBuilder().API(EServerApi.Library).ConvertToNetPacket());
		header = ReadExactly(stream, 6);
		Assert.Equal(541, header[0] | (header[1] << 8));
		ReadExactly(stream, header[2] | (header[3] << 8) | (header[4] << 16) | (header[5] << 24));
		connection.Disconnect();
		Pump(connection, () => disconnected);
		listener.Stop();
	}

	// What one side writes the other reads back, in either byte order: 64-bit integers, doubles,
	// and a default count that means the rest (string) or the whole destination (bytes).
	[Fact]
	public void NetBufferReadsBackWhatItWrites()
	{
		foreach (bool little in new[] { false, true })
		{
			var buffer = new NetBuffer { LittleEndian = little };
			buffer.WriteInt64(-0x0102030405060708L);
			buffer.WriteDouble(2.5);
			buffer.WriteString("tail");
			buffer.Position = 0;
			Assert.Equal(-0x0102030405060708L, buffer.ReadInt64());
			Assert.Equal(2.5, buffer.ReadDouble());
			Assert.Equal("tail", buffer.ReadString());
			buffer.Position = 8;
			Assert.Throws<System.IO.EndOfStreamException>(() => buffer.ReadBytes(new byte[16]));
		}
	}

	static void Pump(NetConnection connection, Func<bool> done)
	{
		var until = DateTime.UtcNow.AddSeconds(10);
		while (!done() && DateTime.UtcNow < until)
		{
			connection.InvokeEvents();
			Thread.Sleep(10);
		}
		Assert.True(done());
	}

	static byte[] ReadExactly(NetworkStream stream, int count)
	{
		var data = new byte[count];
		stream.ReadExactly(data, 0, count);
		return data;
	}
}
