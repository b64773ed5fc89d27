using Garmerel.Network;

namespace Game.Network.SerializableData
{
	/// <summary>
	/// Reads one player record from a packet. The fields must be read in exactly this order and
	/// with these widths for the rest of the packet to line up.
	/// </summary>
	public struct GPPlayer
	{
		public bool isGround;

		public bool isNoob;

		public int id;

		public float mass;

		public float radius;

		public string nickname;

		public ushort skinId;

		public uint color;

		public float x;

		public float y;

		public float z;

		private sbyte _header;

		public static void FromPacket(NetPacket packet, ref GPPlayer gpPlayer)
		{
			// The header is read as sbyte and sign-extended when masked. For example, byte 0x85 is
			// read as -123: -123 & 128 gives 128, so isGround is true, and -123 & 127 gives id 5.
			gpPlayer._header = packet.ReadInt8();
			// The header packs the ground flag in bit 7 and the id in the low seven bits, as in GPSync.
			gpPlayer.isGround = (gpPlayer._header & 128) != 0;
			gpPlayer.id = gpPlayer._header & 127;
			gpPlayer.mass = packet.ReadSingle();
			gpPlayer.radius = packet.ReadSingle();
			// The nickname is prefixed by its length as an unsigned 16-bit value.
			gpPlayer.nickname = packet.ReadString(packet.ReadUInt16());
			gpPlayer.skinId = packet.ReadUInt16();
			gpPlayer.color = packet.ReadUInt32();
			gpPlayer.isNoob = packet.ReadUInt8() == 1;
			gpPlayer.x = packet.ReadSingle();
			gpPlayer.y = packet.ReadSingle();
			gpPlayer.z = packet.ReadSingle();
		}
	}
}
