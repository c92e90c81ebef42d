/*
 * Base for packet decoders, holding the BinaryReader a packet reads from and the header it parsed
 * or was handed. The reader field is internal, so callers can point a packet at a stream with an
 * object initializer, as the connection does for greeting and error packets.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
namespace SelriNex.SphinxQL
{
	internal abstract class SphinxPacketReader
	{
		protected SphinxPacketReader()
		{
		}

		protected SphinxPacketReader(BinaryReader reader)
		{
			this.reader = reader;
		}

		internal PacketHeader GetHeader()
		{
			return header;
		}

		internal void SetHeader(PacketHeader value)
		{
			header = value;
		}

		protected void ReadHeader()
		{
			this.SetHeader(BinaryReaderExtensions.ReadPacketHeader(this.reader));
		}

		protected string ReadNullTerminatedString(Encoding encoding)
		{
			List<byte> bytes = new List<byte>();
			// Consumes the terminating zero without keeping it; a stream that ends first makes
			// ReadByte throw EndOfStreamException.
			for (byte value = this.reader.ReadByte(); value != 0; value = this.reader.ReadByte())
			{
				bytes.Add(value);
			}
			return encoding.GetString(bytes.ToArray());
		}

		internal abstract void ReadPayload();

		protected abstract void TraceDebug(string message);

		internal BinaryReader reader;

		private PacketHeader header;
	}
}
