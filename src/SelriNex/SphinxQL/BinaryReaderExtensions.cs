/*
 * Little-endian decoding helpers for mysql41 packets: strings with a variable-width length prefix,
 * the 24-bit payload length of a packet header, and 16- and 32-bit integers.
 */
using System.IO;
using System.Text;
namespace SelriNex.SphinxQL
{
	internal static class BinaryReaderExtensions
	{
		/// <summary>
		/// Reads a length-encoded string; the length byte 0xFB stands for NULL.
		/// </summary>
		internal static string ReadString(this BinaryReader reader, Encoding encoding)
		{
			byte first = reader.ReadByte();
			long length;
			switch (first)
			{
			case 0xFB:
				return null;
			case 0xFC:
				length = reader.ReadUInt16();
				break;
			case 0xFD:
				// Three-byte length, two low bytes then the high byte, so FD 01 02 03 gives
				// 0x030201.
				length = reader.ReadUInt16() | reader.ReadByte() << 16;
				break;
			case 0xFE:
				length = reader.ReadInt64();
				break;
			default:
				length = first;
				break;
			}
			return encoding.GetString(reader.ReadBytes((int)length));
		}

		internal static PacketHeader ReadPacketHeader(this BinaryReader reader)
		{
			// Only the low 24 bits are the length and the top byte is dropped, so 07 00 00 02
			// gives 7.
			return new PacketHeader(reader.ReadInt32() & 0xFFFFFF);
		}

		internal static ushort ReadUInt16(this BinaryReader reader)
		{
			return (ushort)(reader.ReadByte() | reader.ReadByte() << 8);
		}

		internal static int ToInt32LittleEndian(byte[] value)
		{
			return value[0] | value[1] << 8 | value[2] << 16 | value[3] << 24;
		}
	}
}
