/*
 * A growable byte buffer for building and parsing network data. Data holds the bytes, Length marks
 * how many are valid and Position is where the next read or write happens; the setters keep
 * Position within Length and grow Length when Position passes it. Writes grow the array as needed
 * and overwrite bytes at Position. Reads throw EndOfStreamException when too few bytes remain
 * before Length. Multi-byte values follow the order chosen by the LittleEndian field, and strings
 * are raw UTF-8 with no length prefix.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Garmerel.Network
{
    public class NetBuffer
    {
        #region Constructors

        /// <summary>
        /// Capacity starts at zero, so a capacity of zero or less leaves Data null until the first
        /// write grows it; the default gives a 256-byte array.
        /// </summary>
        public NetBuffer(int capacity = 256)
        {
            Resize(capacity);
        }

        #endregion

        #region Properties

        public int Capacity { get; protected set; }

        public byte[] Data { get; protected set; }

        /// <summary>
        /// Negative values are ignored. Growing past Capacity reallocates, and shrinking pulls
        /// Position back so it never exceeds Length. Bytes between an old and a new Length are not
        /// cleared unless they sit in a freshly allocated array, which starts zeroed.
        /// </summary>
        public int Length
        {
            get { return _length; }
            set
            {
                if (value < 0)
                {
                    return;
                }

                if (value > Capacity)
                {
                    Resize(value);
                }

                if (_position > value)
                {
                    _position = value;
                }

                _length = value;
            }
        }

        /// <summary>
        /// Values below zero or above Capacity are ignored silently. Moving past Length extends
        /// Length, so any bytes skipped over become part of the data.
        /// </summary>
        public int Position
        {
            get { return _position; }
            set
            {
                if (value < 0 || value > Capacity)
                {
                    return;
                }

                if (value > _length)
                {
                    _length = value;
                }

                _position = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only grows: it returns false and keeps the array when size already fits. The new
        /// capacity is the larger of size and double the old one, e.g. 256 needing 257 becomes 512
        /// and needing 1000 becomes 1000; the first Length bytes are copied over.
        /// </summary>
        protected virtual bool Resize(int size)
        {
            if (size <= Capacity)
            {
                return false;
            }

            var capacity = Math.Max(size, Capacity * 2);
            var data = new byte[capacity];

            Capacity = capacity;

            if (Data != null && Length != 0)
            {
                Buffer.BlockCopy(Data, 0, data, 0, Length);
            }

            Data = data;

            return true;
        }

        /// <summary>
        /// Decodes every byte from 0 to Length as UTF-8, regardless of Position.
        /// </summary>
        public override string ToString()
        {
            if (Length == 0)
            {
                return string.Empty;
            }

            return Encoding.UTF8.GetString(Data, 0, Length);
        }

        #endregion

        #region Writing

        /// <summary>
        /// Every writer follows this pattern: grow to fit Position plus its size, then write
        /// through Position++, whose setter also extends Length; the return value is the number of
        /// bytes written.
        /// </summary>
        public int WriteInt8(byte value)
        {
            Resize(Position + 1);
            Data[Position++] = value;
            return 1;
        }

        /// <summary>
        /// Writes the sbyte's two's-complement bit pattern as one byte, e.g. -1 becomes 0xFF.
        /// </summary>
        public int WriteUInt8(sbyte value)
        {
            return WriteInt8((byte)value);
        }

        public int WriteInt16(short value)
        {
            Resize(Position + 2);

            // Low byte first when LittleEndian equals the host's BitConverter.IsLittleEndian, high
            // byte first otherwise. On a little-endian host, true gives little-endian output and
            // the default false gives big-endian, e.g. 0x1234 with false writes 0x12 then 0x34.
            if (BitConverter.IsLittleEndian == LittleEndian)
            {
                Data[Position++] = (byte)(value >> 0);
                Data[Position++] = (byte)(value >> 8);
            }
            else
            {
                Data[Position++] = (byte)(value >> 8);
                Data[Position++] = (byte)(value >> 0);
            }

            return 2;
        }

        /// <summary>
        /// The cast keeps the same 16 bits, so the bytes match those of the signed value.
        /// </summary>
        public int WriteUInt16(ushort value)
        {
            return WriteInt16((short)value);
        }

        public int WriteInt32(int value)
        {
            Resize(Position + 4);

            if (BitConverter.IsLittleEndian == LittleEndian)
            {
                Data[Position++] = (byte)(value >> 0);
                Data[Position++] = (byte)(value >> 8);
                Data[Position++] = (byte)(value >> 16);
                Data[Position++] = (byte)(value >> 24);
            }
            else
            {
                Data[Position++] = (byte)(value >> 24);
                Data[Position++] = (byte)(value >> 16);
                Data[Position++] = (byte)(value >> 8);
                Data[Position++] = (byte)(value >> 0);
            }

            return 4;
        }

        public int WriteUInt32(uint value)
        {
            return WriteInt32((int)value);
        }

        public int WriteInt64(long value)
        {
            Resize(Position + 8);

            if (BitConverter.IsLittleEndian == LittleEndian)
            {
                Data[Position++] = (byte)(value >> 00);
                Data[Position++] = (byte)(value >> 08);
                Data[Position++] = (byte)(value >> 16);
                Data[Position++] = (byte)(value >> 24);
                Data[Position++] = (byte)(value >> 32);
                Data[Position++] = (byte)(value >> 40);
                Data[Position++] = (byte)(value >> 48);
                Data[Position++] = (byte)(value >> 56);
            }
            else
            {
                Data[Position++] = (byte)(value >> 56);
                Data[Position++] = (byte)(value >> 48);
                Data[Position++] = (byte)(value >> 40);
                Data[Position++] = (byte)(value >> 32);
                Data[Position++] = (byte)(value >> 24);
                Data[Position++] = (byte)(value >> 16);
                Data[Position++] = (byte)(value >> 08);
                Data[Position++] = (byte)(value >> 00);
            }

            return 8;
        }

        public int WriteUInt64(ulong value)
        {
            return  WriteInt64((long) value);
        }

        /// <summary>
        /// Explicit layout puts the int and the float at the same offset, so writing one and
        /// reading the other reinterprets the 32 bits without numeric conversion, e.g. 1.0f reads
        /// back as 0x3F800000.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct IntFloatConverter
        {
            #region Fields

            [FieldOffset(0)] private int _int;

            [FieldOffset(0)] private float _float;

            #endregion

            #region Methods

            public int ToInt(float value)
            {
                _float = value;
                return _int;
            }

            public float ToFloat(int value)
            {
                _int = value;
                return _float;
            }

            #endregion
        }

        /// <summary>
        /// Shared by WriteSingle and ReadSingle; each call sets one view and reads the other, so no
        /// value carries over between calls.
        /// </summary>
        private IntFloatConverter _converter;

        public int WriteSingle(float value)
        {
            return WriteInt32(_converter.ToInt(value));
        }

        /// <summary>
        /// BitConverter supplies the 64-bit pattern and WriteInt64 supplies the byte order, so
        /// doubles follow the same LittleEndian rule as integers.
        /// </summary>
        public int WriteDouble(double value)
        {
            return WriteInt64(BitConverter.DoubleToInt64Bits(value));
        }

        /// <summary>
        /// A count of zero means the rest of source from offset, e.g. length 10 and offset 4 copies
        /// 6 bytes. The range check runs before that widening, so with count zero it rejects only
        /// an offset past the end, and an offset equal to the length copies nothing.
        /// </summary>
        public int WriteBytes(byte[] source, int offset = 0, int count = 0)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            var size = source.Length;
            if (offset < 0 || offset + count > size)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            if (count == 0)
            {
                count = size - offset;
            }

            Resize(Position + count);

            Buffer.BlockCopy(source, offset, Data, Position, count);
            Position += count;

            return count;
        }

        /// <summary>
        /// Grows by the UTF-8 byte count first because GetBytes writes straight into Data and needs
        /// the room. It returns bytes, not characters, e.g. "é" returns 2. No length is written, so
        /// a reader must know the count.
        /// </summary>
        public int WriteString(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var bytes = Encoding.UTF8.GetByteCount(value);

            Resize(Position + bytes);

            Position += Encoding.UTF8.GetBytes(value, 0, value.Length, Data, Position);

            return bytes;
        }

        #endregion

        #region Reading

        /// <summary>
        /// Returns the stored byte as sbyte, so 0xFF reads as -1; ReadUInt8 casts it back to 255.
        /// </summary>
        public sbyte ReadInt8()
        {
            if ((Length - Position) < 1)
            {
                throw new EndOfStreamException();
            }

            return (sbyte)Data[Position++];
        }

        public byte ReadUInt8()
        {
            return (byte)ReadInt8();
        }

        public short ReadInt16()
        {
            if ((Length - Position) < 2)
            {
                throw new EndOfStreamException();
            }

            // C# evaluates operands left to right, so the first Position++ reads the byte that was
            // written first; the order rule is the same as in WriteInt16.
            if (BitConverter.IsLittleEndian == LittleEndian)
            {
                return
                    (short)
                        ((((Data[Position++] << 0) | (Data[Position++] << 8))));
            }

            return
                (short)
                    ((((Data[Position++] << 8) | (Data[Position++] << 0))));
        }

        public ushort ReadUInt16()
        {
            return (ushort)ReadInt16();
        }

        public int ReadInt32()
        {
            if ((Length - Position) < 4)
            {
                throw new EndOfStreamException();
            }

            if (BitConverter.IsLittleEndian == LittleEndian)
            {
                // Each byte is promoted to int before shifting, so the byte shifted by 24 can set
                // the sign bit and give a negative result, as intended for Int32.
                return
                    (int)
                        ((((Data[Position++] << 0) | (Data[Position++] << 8)) |
                          ((Data[Position++] << 16) | (Data[Position++] << 24))));
            }

            return
                (int)
                    ((((Data[Position++] << 24) | (Data[Position++] << 16)) |
                      ((Data[Position++] << 8) | (Data[Position++] << 0))));
        }

        public uint ReadUInt32()
        {
            return (uint)ReadInt32();
        }

        public long ReadInt64()
        {
            if ((Length - Position) < 8)
            {
                throw new EndOfStreamException();
            }

            if (BitConverter.IsLittleEndian == LittleEndian)
            {
                // Each byte is widened to long before shifting, because an int shift by 32 or more
                // uses the count modulo 32 and would lose the upper bytes.
                return
                    (((long)Data[Position++] << 00) | ((long)Data[Position++] << 08) |
                     ((long)Data[Position++] << 16) | ((long)Data[Position++] << 24) |
                     ((long)Data[Position++] << 32) | ((long)Data[Position++] << 40) |
                     ((long)Data[Position++] << 48) | ((long)Data[Position++] << 56));
            }

            return
                (((long)Data[Position++] << 56) | ((long)Data[Position++] << 48) |
                 ((long)Data[Position++] << 40) | ((long)Data[Position++] << 32) |
                 ((long)Data[Position++] << 24) | ((long)Data[Position++] << 16) |
                 ((long)Data[Position++] << 08) | ((long)Data[Position++] << 00));
        }

        public ulong ReadUInt64()
        {
            return (ulong)ReadInt64();
        }

        public float ReadSingle()
        {
            // Checks the same 4 bytes that ReadInt32 checks, then reinterprets those bits as a
            // float through _converter.
            if ((Length - Position) < 4)
            {
                throw new EndOfStreamException();
            }

            return _converter.ToFloat(ReadInt32());
        }

        public double ReadDouble()
        {
            if ((Length - Position) < 8)
            {
                throw new EndOfStreamException();
            }

            // Mirrors WriteDouble: the 64-bit pattern in the LittleEndian order.
            return BitConverter.Int64BitsToDouble(ReadInt64());
        }

        /// <summary>
        /// Uses the same count rules as WriteBytes, with zero meaning fill dest from offset to its
        /// end. When too few bytes remain, EndOfStreamException is thrown before anything is copied
        /// and Position stays unchanged.
        /// </summary>
        public void ReadBytes(byte[] dest, int offset = 0, int count = 0)
        {
            if (dest == null)
            {
                throw new ArgumentNullException("dest");
            }

            var size = dest.Length;

            if (offset < 0 || offset + count > size)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            if (count == 0)
            {
                count = size - offset;
            }

            // Checked after a count of zero is widened to the whole destination.
            if (Position + count > Length)
            {
                throw new EndOfStreamException();
            }

            Buffer.BlockCopy(Data, Position, dest, offset, count);
            Position += count;
        }

        /// <summary>
        /// Takes the byte count from the caller, or all remaining bytes. A count that splits a
        /// multi-byte UTF-8 sequence decodes the cut part as replacement characters.
        /// </summary>
        public string ReadString(int count = 0)
        {
            if (count == 0)
            {
                // A count of zero means everything from Position to Length.
                count = Length - Position;
            }

            // Reached when count was zero and nothing remains after Position.
            if (count == 0)
            {
                return string.Empty;
            }

            if ((Length - Position) < count)
            {
                throw new EndOfStreamException();
            }

            var result = Encoding.UTF8.GetString(Data, Position, count);
            Position += count;
    
            return result;
        }

        #endregion

        /// <summary>
        /// Chooses the byte order for every multi-byte read and write and defaults to false; the
        /// writer and the reader of a stream must use the same setting.
        /// </summary>
        public bool LittleEndian;
        /// <summary>
        /// Backing fields for Length and Position; being protected, derived classes can set them
        /// directly without the setters' checks.
        /// </summary>
        protected int _length;
        protected int _position;
    }
}
