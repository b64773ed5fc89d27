/*
 * Frames game traffic. A UDP datagram has no header, and its whole buffer is treated as the
 * payload. On TCP, packet id 0 uses a big-endian header made of a 16-bit field and a 32-bit
 * length, while every other id uses a little-endian 16-bit length. The byte-order flag is switched
 * in each header method, so the body is read or written in the same order.
 */
using System.Net.Sockets;
using Garmerel.Network;

public class NetGameConnection : NetConnection
{
	public NetGameConnection(ProtocolType type)
		: base(type)
	{
	}

	protected override int ReadHeader()
	{
		if (protocol == ProtocolType.Udp)
		{
			return readBuffer.Length;
		}
		if (packetId == 0)
		{
			LittleEndian = false;
			readBuffer.ReadInt16();
			return readBuffer.ReadInt32();
		}
		LittleEndian = true;
		ushort result = readBuffer.ReadUInt16();
		return result;
	}

	protected override void WriteHeader(NetPacket packet)
	{
		if (protocol != ProtocolType.Udp)
		{
			if (packetId == 0)
			{
				LittleEndian = false;
				sendBuffer.WriteInt16(541);
				sendBuffer.WriteInt32(packet.Length);
			}
			else
			{
				LittleEndian = true;
				// The length is cast to short, so it has to fit in 16 bits.
				sendBuffer.WriteInt16((short)packet.Length);
			}
		}
	}
}
