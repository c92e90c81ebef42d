/*
 * Decodes an end-of-data packet into a warning count and a server status. It does so either by
 * reading header and body from the stream or, through Parse, from bytes a caller has already read.
 */
namespace SelriNex.SphinxQL
{
	internal sealed partial class EofPacket : SphinxPacketReader
	{
		internal int GetWarningCount()
		{
			return warningCount;
		}

		private void SetWarningCount(int value)
		{
			warningCount = value;
		}

		internal ServerStatus GetStatus()
		{
			return status;
		}

		private void SetStatus(ServerStatus value)
		{
			status = value;
		}

		internal override void ReadPayload()
		{
			this.ReadHeader();
			this.payload = this.reader.ReadBytes(this.GetHeader().GetLength());
			this.ParseBody();
		}
		
		private void ParseBody()
		{
			// Byte 0 is the marker byte, bytes 1 and 2 hold the warning count, and bytes 3 and 4
			// hold the status flags.
			this.SetWarningCount(EndianBitConverter.ReadInt16(this.payload, 1));
			this.SetStatus((ServerStatus)EndianBitConverter.ReadInt16(this.payload, 3));
		}

		internal static EofPacket Parse(PacketHeader header, byte[] data)
		{
			// Built without a reader, so only the bytes passed in are parsed.
			EofPacket packet = new EofPacket(null);
			packet.SetHeader(header);
			packet.payload = data;
			packet.ParseBody();
			return packet;
		}

		protected override void TraceDebug(string message)
		{
		}

		private byte[] payload;

		private int warningCount;

		private ServerStatus status;
	}
}
