/*
 * Reads values from one received packet in order by advancing a single cursor, m_index, which is
 * exposed as Offset and counts from the start of the packet. The constructor first
 * decodes the four-byte header: three bytes of payload length, then the sequence number. Each read
 * calls ThrowIfFinished, which fails when the cursor reaches the packet length. The read then
 * slices at the cursor and skips past the bytes it consumed.
 */
using System.Buffers.Binary;
using System.Text;
using Annotations;
using App.Sphinx;
using Localization;

namespace Expressions;

internal struct PacketReader
{
	public PacketReader(ref ReadOnlyMemory<byte> bytes)
	{
		m_index = 0;
		m_sequenceNumber = 0;
		m_payloadEnd = 0;
		m_bytes = bytes;
		ReadHeader();
	}

	[SharedMarker]
	internal byte PeekFirstByte() => Packet.Span[PacketHeaderLength];

	internal bool HasUnreadBytes() => Offset < Packet.Length;

	[SharedMarker]
	internal int GetSequenceNumber() => m_sequenceNumber;

	private void SetSequenceNumber(int value) => m_sequenceNumber = value;

	[SharedMarker]
	internal int GetPayloadEnd() => m_payloadEnd;

	private void SetPayloadEnd(int value) => m_payloadEnd = value;

	private int Offset
	{
		[SharedMarker]
		get => m_index;
		set => m_index = value;
	}

	private ReadOnlyMemory<byte> Packet
	{
		[SharedMarker]
		get => m_bytes;
	}

	public byte ReadByte()
	{
		ThrowIfFinished();
		var value = Packet.Span[Offset];
		Skip();
		return value;
	}

	public ReadOnlyMemory<byte> ReadBytes(int length)
	{
		ThrowIfFinished();
		var value = Packet.Slice(Offset, length);
		Skip(length);
		return value;
	}

	public ReadOnlyMemory<byte> ReadRemainingBytes()
	{
		ThrowIfFinished();
		// The payload end is measured from after the header, so adding PacketHeaderLength gives
		// the absolute end offset. With a payload of 10 bytes and the cursor at 6, this reads 8
		// bytes.
		var length = GetPayloadEnd() - Offset + PacketHeaderLength;
		var value = Packet.Slice(Offset, length);
		Skip(length);
		return value;
	}

	public short ReadInt16()
	{
		ThrowIfFinished();
		var value = BinaryPrimitives.ReadInt16LittleEndian(Packet.Span.Slice(Offset, 2));
		Skip(2);
		return value;
	}

	public ushort ReadUInt16()
	{
		ThrowIfFinished();
		var value = BinaryPrimitives.ReadUInt16LittleEndian(Packet.Span.Slice(Offset, 2));
		Skip(2);
		return value;
	}

	public int ReadInt32()
	{
		ThrowIfFinished();
		var value = BinaryPrimitives.ReadInt32LittleEndian(Packet.Span.Slice(Offset, 4));
		Skip(4);
		return value;
	}

	private int ReadIntegerFixedLength(int length)
	{
		ThrowIfFinished();
		var value = 0;
		var actualLength = Packet.Length <= length ? Packet.Length : length;
		for (var i = 0; i < actualLength; i++)
		{
			var shift = i * 8;
			// Assembles the bytes little-endian, so 34 12 read with length 2 gives 0x1234.
			value |= unchecked(Packet.Span[Offset + i] << shift);
		}
		Skip(actualLength);
		return value;
	}

	private long ReadInt64()
	{
		ThrowIfFinished();
		long value = 0;
		for (var i = 0; i < 8; i++)
		{
			var shift = i * 8;
			value |= (long) Packet.Span[Offset + i] << shift;
		}
		Skip(8);
		return value;
	}

	public ReadOnlyMemory<byte> ReadLengthEncodedBytes(bool alwaysCopy = false)
	{
		ThrowIfFinished();
		var length = ReadStringLengthInternal();
		var value = Packet.Slice(Offset, length);
		// Without alwaysCopy the result shares the packet's memory, so a copy is needed when the
		// value must outlive that buffer.
		if (alwaysCopy)
		{
			var copy = new byte[length];
			value.Span.CopyTo(copy);
			value = new(copy);
		}
		Skip(length);
		return value;
	}

	public long ReadLengthEncodedInteger()
	{
		ThrowIfFinished();
		var left = ReadByte();
		// Values 0 to 250 are stored in the marker byte itself. The markers 0xfc and 0xfd
		// introduce 2- and 3-byte values, and any other marker introduces an 8-byte value.
		if (left < 251)
		{
			return left;
		}
		switch (left)
		{
		case 0xfc: // typeLength = 0x02
			left = 2;
			break;
		case 0xfd: // typeLength = 0x03
			left = 3;
			break;
		default:
			return ReadInt64();
		}
		return ReadIntegerFixedLength(left);
	}

	public string ReadNullTerminatedString(Encoding encoding)
	{
		ThrowIfFinished();
		var start = Offset;
		// Scans to the first zero byte or to the end of the packet and decodes the bytes between.
		// It then consumes the terminator if one is present, so a string with no terminator still
		// returns the rest of the packet.
		while (HasUnreadBytes())
		{
			var bytes = Packet;
			var currentValue = bytes.Span[Offset];
			if (currentValue == 0)
				break;
			Skip();
		}
		var value = ConversionExtensions.GetString(encoding, Packet.Span.Slice(start, Offset - start));
		if (HasUnreadBytes())
		{
			if (Packet.Span[Offset] == 0)
				Skip();
		}
		return value;
	}

	public ReadOnlyMemory<byte> ReadNullableBytes()
	{
		ThrowIfFinished();
		// The marker 0xFB means NULL and yields an empty memory; any other marker is read as
		// length-encoded bytes.
		if (Packet.Span[Offset] == 0xFB)
		{
			Skip();
			return default;
		}
		else
		{
			return ReadLengthEncodedBytes();
		}
	}

	private int ReadStringLengthInternal()
	{
		ThrowIfFinished();
		int length = Packet.Span[Offset];
		Skip();
		// Uses the same markers as ReadLengthEncodedInteger, except that 0xfb is rejected because
		// a length cannot be NULL, and 0xfe is followed by a four-byte length.
		switch (length)
		{
		case 0xfb: // Type = NULL
			throw new FormatException(StringTable.ResourceText130());
		case 0xfc: // typeLength = 0x02
			length = ReadIntegerFixedLength(2);
			break;
		case 0xfd: // typeLength = 0x03
			length = ReadIntegerFixedLength(3);
			break;
		case 0xfe:
			length = ReadInt32();
			break;
		}
		return length;
	}

	private void ReadHeader()
	{
		ThrowIfFinished();
		SetPayloadEnd(ReadIntegerFixedLength(3));
		SetSequenceNumber(ReadByte());
	}

	private void ThrowIfFinished()
	{
		if (Offset == Packet.Length)
			ThrowHelper.HaltEndOfStream2();
	}

	private void Skip(int skip = 1) => Offset += skip;

	private const int PacketHeaderLength = 4;
	private ReadOnlyMemory<byte> m_bytes;
	private int m_index;
	private int m_sequenceNumber;
	private int m_payloadEnd;
}
