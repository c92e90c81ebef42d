/*
 * Builds one outgoing packet in a pooled byte array, after a reserved four-byte header, and sends
 * it, unless a subclass supplied a fixed payload to send instead. A subclass calls AllocateBuffer
 * before any Write method and WriteLengthHeader after the last write, because the header is
 * computed from the running body length. Every write advances m_writeBuffer past the bytes it
 * wrote and adds them to m_length. Dispose returns the array to the pool.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Text;
using Annotations;

namespace Expressions;

internal abstract class PacketWriter : IDisposable
{
	public void Dispose()
	{
		if (m_bytes is not null)
			ArrayPool<byte>.Shared.Return(m_bytes);
	}

	internal Task SendAsync(SphinxSocketConnection connection, bool sequential, CancellationToken cancellationToken = default) =>
		connection.SendAsync(BuildPacket(), sequential, cancellationToken).AsTask();

	protected void SetFixedPayload(ReadOnlyMemory<byte> payload) => m_payload = payload;

	protected void AllocateBuffer()
	{
		// The first four bytes stay free for the header, and the pool may hand back an array
		// larger than 512 bytes.
		m_bytes = ArrayPool<byte>.Shared.Rent(512);
		m_writeBuffer = m_bytes.AsMemory()[PacketHeaderLength..];
	}

	protected void WriteInt32(int value)
	{
		const int requiredBytes = 4;
		if (m_writeBuffer.Length < requiredBytes)
			ResizeWriteBuffer(requiredBytes);
		BinaryPrimitives.WriteInt32LittleEndian(m_writeBuffer.Span, value);
		m_length += requiredBytes;
		m_writeBuffer = m_writeBuffer[requiredBytes..];
	}

	protected void WriteUInt8(byte value)
	{
		const int requiredBytes = 1;
		if (m_writeBuffer.Length < requiredBytes)
			ResizeWriteBuffer(requiredBytes);
		m_writeBuffer.Span[0] = value;
		m_length += requiredBytes;
		m_writeBuffer = m_writeBuffer[requiredBytes..];
	}

	protected void WriteBytes(ReadOnlySpan<byte> bytes)
	{
		if (m_writeBuffer.Length < bytes.Length)
			ResizeWriteBuffer(bytes.Length);
		bytes.CopyTo(m_writeBuffer.Span);
		m_length += bytes.Length;
		m_writeBuffer = m_writeBuffer[bytes.Length..];
	}

	protected void WriteNullTerminatedString(string value)
	{
		var encodedLength = value is null ? 0 : Encoding.UTF8.GetByteCount(value);
		const int nullSignLength = 1;
		// Room is needed for the UTF-8 bytes plus the zero byte that ends the string.
		if (m_writeBuffer.Length < encodedLength + nullSignLength)
			ResizeWriteBuffer(encodedLength + nullSignLength);
		ConversionExtensions.GetBytes(Encoding.UTF8, value.AsSpan(), m_writeBuffer.Span);
		m_length += encodedLength;
		m_writeBuffer = m_writeBuffer[encodedLength..];
		m_writeBuffer.Span[0] = 0;
		m_length += 1;
		m_writeBuffer = m_writeBuffer[1..];
	}

	protected void WriteLengthHeader()
	{
		var bytes = m_bytes.AsSpan();
		const int sequenceNumberOne = 0x0100_0000;
		// The length fills the low three bytes and sequence number 1 fills the high byte, so a
		// 10-byte body yields the header bytes 0A 00 00 01.
		BinaryPrimitives.WriteInt32LittleEndian(bytes, sequenceNumberOne + m_length);
	}

	/// <summary>
	/// A non-empty fixed payload takes precedence over written bytes; otherwise the packet is the
	/// header plus m_length bytes.
	/// </summary>
	protected virtual ReadOnlyMemory<byte> BuildPacket() => m_payload.Length > 0 ? m_payload : m_bytes.AsMemory()[..(m_length + PacketHeaderLength)];

	private void ResizeWriteBuffer(int requiredBytes)
	{
		if (m_writeBuffer.Length >= requiredBytes)
			return;

		var length = m_length + PacketHeaderLength;
		var oldBytes = m_bytes;
		// Doubles the array, or grows it to fit the write when doubling is not enough, copies the
		// header and the bytes written so far, and returns the old array to the pool.
		m_bytes = ArrayPool<byte>.Shared.Rent(Math.Max(oldBytes.Length * 2, length + requiredBytes));
		oldBytes.AsSpan(0, length).CopyTo(m_bytes);
		ArrayPool<byte>.Shared.Return(oldBytes);
		m_writeBuffer = m_bytes.AsMemory()[length..];
	}

	private const int PacketHeaderLength = 4;
	private byte[] m_bytes;
	private Memory<byte> m_writeBuffer;
	private int m_length;
	private ReadOnlyMemory<byte> m_payload;
}
