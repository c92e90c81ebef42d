/*
 * Parses the server's greeting packet field by field from the stream. It reads protocol version,
 * server version text, connection id, two pieces of auth data, a 16-bit auth value, character set
 * and status flags, and keeps each in its own field.
 */
using System.Text;
using SelriNex.NativeApi;
namespace SelriNex.SphinxQL
{
	internal sealed class HandshakePacket : SphinxPacketReader
	{
		internal int GetConnectionId()
		{
			return connectionId;
		}

		private void SetConnectionId(int value)
		{
			connectionId = value;
		}

		internal string GetServerVersion()
		{
			return serverVersion;
		}

		private void SetServerVersion(string value)
		{
			serverVersion = value;
		}

		internal byte GetProtocolVersion()
		{
			return protocolVersion;
		}

		private void SetProtocolVersion(byte value)
		{
			protocolVersion = value;
		}

		internal byte GetCharacterSet()
		{
			return characterSet;
		}

		private void SetCharacterSet(byte value)
		{
			characterSet = value;
		}

		internal byte[] GetAuthPluginDataPart1()
		{
			return authPluginDataPart1;
		}

		private void SetAuthPluginDataPart1(byte[] value)
		{
			authPluginDataPart1 = value;
		}

		internal byte[] GetReservedBytes()
		{
			return reservedBytes;
		}

		private void SetReservedBytes(byte[] value)
		{
			reservedBytes = value;
		}

		internal byte[] GetAuthPluginDataPart2()
		{
			return authPluginDataPart2;
		}

		private void SetAuthPluginDataPart2(byte[] value)
		{
			authPluginDataPart2 = value;
		}

		internal ServerStatus GetServerStatus()
		{
			return serverStatus;
		}

		private void SetServerStatus(ServerStatus value)
		{
			serverStatus = value;
		}

		internal AuthMethod GetAuthMethod()
		{
			return authMethod;
		}

		private void SetAuthMethod(AuthMethod value)
		{
			authMethod = value;
		}

		/// <summary>
		/// Reads must stay in this order because each one advances the shared stream; after the
		/// null-terminated version string come exactly 44 fixed bytes (4+8+1+2+1+2+13+13).
		/// </summary>
		internal override void ReadPayload()
		{
			this.ReadHeader();
			this.SetProtocolVersion(this.reader.ReadByte());
			this.ReadServerVersion();
			this.SetConnectionId(this.reader.ReadInt32());
			this.SetAuthPluginDataPart1(this.reader.ReadBytes(8));
			// One filler byte between the two auth parts is read and discarded.
			this.reader.ReadByte();
			// This 16-bit value is read through the extension method, while the status below uses
			// BinaryReader's own little-endian ReadUInt16.
			this.SetAuthMethod((AuthMethod)BinaryReaderExtensions.ReadUInt16(this.reader));
			this.SetCharacterSet(this.reader.ReadByte());
			this.SetServerStatus((ServerStatus)this.reader.ReadUInt16());
			// Auth data part two and the reserved block are taken as 13 bytes each.
			this.SetAuthPluginDataPart2(this.reader.ReadBytes(13));
			this.SetReservedBytes(this.reader.ReadBytes(13));
		}

		protected override void TraceDebug(string message)
		{
		}

		private void ReadServerVersion()
		{
			// Reads bytes up to the zero terminator and decodes them as UTF-8.
			this.SetServerVersion(this.ReadNullTerminatedString(Encoding.UTF8));
		}

		private int connectionId;

		private string serverVersion;

		private byte protocolVersion;

		private byte characterSet;

		private byte[] authPluginDataPart1;

		private byte[] reservedBytes;

		private byte[] authPluginDataPart2;

		private ServerStatus serverStatus;

		private AuthMethod authMethod;
	}
}
