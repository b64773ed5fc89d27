/*
 * A 256-byte NetBuffer with an Id, which NetConnection numbers in receive order.
 */
namespace Garmerel.Network
{
   public class NetPacket : NetBuffer
   {
      public NetPacket() : base(256)
      { }

      public uint Id { get; set; }
   }
}
