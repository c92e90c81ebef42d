/*
 * Splits a large body into chunked packets. Each chunk starts with a little-endian int that holds
 * the sequence number in its high byte and the chunk length below it.
 */
using System.Buffers.Binary;
using Expressions;

namespace Packets;

internal sealed class ChunkedPacketWriter : PacketWriter
{
	private const int c_maxPacketSize = 0x00ff_ffff;
	private readonly byte[] m_bytes;
	private short m_sequenceNumber;

	internal ChunkedPacketWriter(byte[] bytes, byte sequenceNumber)
	{
		m_bytes = bytes;
		m_sequenceNumber = sequenceNumber;
	}

	protected override ReadOnlyMemory<byte> BuildPacket()
	{
		using var ms = new MemoryStream(m_bytes.Length + 1 + ((m_bytes.Length / c_maxPacketSize) + 1) * 4);
		using var writer = new BinaryWriter(ms);

		var bytesRemaining = m_bytes.Length;
		// The first chunk also carries command byte 3, so it takes one body byte less. For
		// example, 0x01000000 body bytes become a first chunk of 0xfffffe bytes and a second chunk
		// of 2 bytes.
		var packetLength = bytesRemaining < c_maxPacketSize - 1 ? bytesRemaining : c_maxPacketSize - 1;

		var packetSize = packetLength + 1;
		writer.Write((m_sequenceNumber << 24) + packetSize);
		writer.Write((byte) 3);
		writer.Write(m_bytes, 0, packetLength);

		var payloadIndex = packetLength;
		bytesRemaining -= packetLength;

		while (bytesRemaining > 0)
		{
			packetLength = bytesRemaining < c_maxPacketSize ? bytesRemaining : c_maxPacketSize;

			writer.Write((++m_sequenceNumber << 24) + packetLength);
			writer.Write(m_bytes, payloadIndex, packetLength);
			bytesRemaining -= packetLength;
			payloadIndex += packetLength;
		}

		writer.Flush();

		// A MemoryStream created with a capacity exposes its buffer, so this yields exactly the
		// written bytes.
		ms.TryGetBuffer(out var payloadBuffer);
		return payloadBuffer;
	}
}
