/*
 * Decodes an error packet into a numeric code and a UTF-8 message, reading the body from a stream
 * whose header has already been set.
 */
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
namespace SelriNex.SphinxQL
{
	internal sealed class ErrorPacket : SphinxPacketReader
	{
		internal override void ReadPayload()
		{
			byte[] payload = this.reader.ReadBytes(this.GetHeader().GetLength() - 1);
			// The message starts at byte 8 and a trailing zero byte is left out, so a 20-byte body
			// ending in 0 gives an 11-byte message.
			int messageLength = (payload[payload.Length - 1] == 0) ? (payload.Length - 9) : (payload.Length - 8);
			this.SetErrorCode(EndianBitConverter.ReadInt16(payload, 0));
			this.SetMessage(Encoding.UTF8.GetString(payload, 8, messageLength));
		}

		protected override void TraceDebug(string message)
		{
		}

		internal string GetMessage()
		{
			return message;
		}

		private void SetMessage(string value)
		{
			message = value;
		}

		internal int GetErrorCode()
		{
			return errorCode;
		}

		private void SetErrorCode(int value)
		{
			errorCode = value;
		}

		private string message;

		private int errorCode;
	}
}
