/*
 * Frames lobby TCP traffic with a 16-bit field followed by a 32-bit length. Reading skips the
 * first field and returns the length. For UDP, reading falls back to the base class and writing
 * adds no header.
 */
using System.Net.Sockets;
using Garmerel.Network;

public class NetLobbyConnection : NetConnection
{
	public NetLobbyConnection(ProtocolType type)
		: base(type)
	{
	}

	protected override int ReadHeader()
	{
		if (protocol == ProtocolType.Udp)
		{
			return base.ReadHeader();
		}
		readBuffer.ReadInt16();
		return readBuffer.ReadInt32();
	}

	protected override void WriteHeader(NetPacket packet)
	{
		if (protocol != ProtocolType.Udp)
		{
			sendBuffer.WriteInt16(541);
			sendBuffer.WriteInt32(packet.Length);
		}
	}
}
