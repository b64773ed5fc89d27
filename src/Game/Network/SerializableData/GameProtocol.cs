/*
 * Builds client-to-server game messages. Each ToPacket takes a fresh packet and writes a one-byte
 * type code first (0, 1, 3, 4 or 255 by struct), then any payload, so the receiver can dispatch on
 * that leading byte.
 */
using Garmerel.Network;

namespace Game.Network.SerializableData {
	public struct GPControl {
		public byte mask;

		public NetPacket ToPacket() {
			NetPacket packet = NetPool.Instance.CreatePacket();
			packet.WriteInt8(0);
			// The mask is one byte; Player sets bit value 16 while accelerating and sends 0 to
			// stop.
			packet.WriteInt8(mask);
			return packet;
		}
	}

	public struct GPTurn {
		public float a; // y 오일러 각

		public NetPacket ToPacket() {
			NetPacket packet = GameServer.CreatePacket();
			packet.WriteInt8(1);
			packet.WriteSingle(a);
			return packet;
		}
	}

	public struct GPDropServer {
		public NetPacket ToPacket() {
			NetPacket packet = GameServer.CreatePacket();
			packet.WriteInt8(3);
			return packet;
		}
	}

	public struct GPPing {
		public NetPacket ToPacket() {
			NetPacket packet = GameServer.CreatePacket();
			packet.WriteInt8(4);
			return packet;
		}
	}

	public struct GPUdpInit {
		public byte id;
		
		public NetPacket ToPacket() {
			NetPacket packet = GameServer.CreatePacket();
			packet.WriteInt8(255);
			packet.WriteInt8(id);
			return packet;
		}
	}
}
