/*
 * Decodes server-to-client world messages. Each static FromPacket fills a caller-supplied struct
 * by ref, reading fields in the exact order and widths they were written, so reordering any read
 * shifts every later field. Player headers pack a flag and a seven-bit id into one signed byte.
 */
using Garmerel.Network;

namespace Game.Network.SerializableData {
	public struct GPMeal {
		public ushort id;
		public float mass;
		public float radius;
		public byte boost;
		public float x;
		public float y;
		public float z;

		// 0: member already set mass and radius by initWOrlState 
		public byte appear;

		// is Appear state data
		public float ax;
		public float ay;
		public float az;

		public static void FromPacket(NetPacket packet, ref GPMeal gpMeal) {
			gpMeal.id = packet.ReadUInt16();
			gpMeal.mass = packet.ReadSingle();
			gpMeal.radius = packet.ReadSingle();
			gpMeal.boost = packet.ReadUInt8();
			gpMeal.x = packet.ReadSingle();
			gpMeal.y = packet.ReadSingle();
			gpMeal.z = packet.ReadSingle();
			gpMeal.appear = packet.ReadUInt8();
			
			// Only appear values 0 and 1 are handled: 0 zeroes the appear position and 1 reads
			// three more floats. Any other value reads nothing further and leaves ax, ay and az as
			// they were in the passed struct.
			if (gpMeal.appear == 0)
			{
				gpMeal.ax = 0f;
				gpMeal.ay = 0f;
				gpMeal.az = 0f;
			}
			else if (gpMeal.appear == 1)
			{
				gpMeal.ax = packet.ReadSingle();
				gpMeal.ay = packet.ReadSingle();
				gpMeal.az = packet.ReadSingle();
			}
		}
	}

	public struct GPState {
		public sbyte playerId;
		public float mass;
		public float radius;

		public static void FromPacket(NetPacket packet, ref GPState gpState) {
			gpState.playerId = packet.ReadInt8();
			gpState.mass = packet.ReadSingle();
			gpState.radius = packet.ReadSingle();
		}
	}

	public struct GPBoost
	{
		public sbyte playerId;
		public sbyte boost;

		public static void FromPacket(NetPacket packet, ref GPBoost gpBoost)
		{
			gpBoost.playerId = packet.ReadInt8();
			gpBoost.boost	 = packet.ReadInt8();
		}
	}


	public struct GPSync {
		public bool isGround;
		public int playerId;
		public float x;
		public float y;
		public float z;
		private sbyte _header;

		public static void FromPacket(NetPacket packet, ref GPSync gpSync) {
			gpSync._header = packet.ReadInt8();

			// The sbyte is sign-extended to int, so bit 8 is set exactly when the byte's top bit
			// is; e.g. byte 0x85 reads as -123, giving isGround true and playerId -123 & 127 = 5.
			gpSync.isGround = (gpSync._header & (1 << 8)) == 0 ? false : true;
			gpSync.playerId = gpSync._header & 127;
			gpSync.x = packet.ReadSingle();
			gpSync.y = packet.ReadSingle();
			gpSync.z = packet.ReadSingle();
		}
	}

	public struct GPTick {
		public bool isGround;
		public int playerId;
		public sbyte dx;
		public sbyte dy;
		public sbyte dz;
		private sbyte _header;

		public static void FromPacket(NetPacket packet, ref GPTick gpTick) {
			gpTick._header = packet.ReadInt8();

			gpTick.isGround = (gpTick._header & (1 << 8)) == 0 ? false : true;
			gpTick.playerId = gpTick._header & 127;
			// The header uses the GPSync layout; each offset is a signed byte from -128 to 127.
			gpTick.dx = packet.ReadInt8();
			gpTick.dy = packet.ReadInt8();
			gpTick.dz = packet.ReadInt8();
		}
	}

	public struct GPCollide {
		public bool isDead1;
		public bool isDead2;
		public int playerId1;
		public int playerId2;
		private sbyte _player1Header;
		private sbyte _player2Header;

		public static void FromPacket(NetPacket packet, ref GPCollide gpCollide) {
			gpCollide._player1Header = packet.ReadInt8();
			gpCollide._player2Header = packet.ReadInt8();
			
			// Each header uses the GPSync layout, with the top bit marking that player as dead.
			gpCollide.isDead1 = (gpCollide._player1Header & (1 << 8)) == 0 ? false : true;
			gpCollide.isDead2 = (gpCollide._player2Header & (1 << 8)) == 0 ? false : true;
			gpCollide.playerId1 = gpCollide._player1Header & 127;
			gpCollide.playerId2 = gpCollide._player2Header & 127;
		}
	}
}
