/*
 * Sends one fixed packet: a header declaring one payload byte with sequence 0, then that byte.
 */
using Expressions;

namespace Packets;

internal sealed class FixedCommandPacket : PacketWriter
{
	public FixedCommandPacket()
	{
		SetFixedPayload(s_data);
	}

	private static readonly ArraySegment<byte> s_data = new(new byte[] { 1, 0, 0, 0, 1 });
}
