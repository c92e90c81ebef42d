namespace SelriNex.SphinxQL
{
	/// <summary>
	/// The four-byte header of a packet; only its payload length is kept.
	/// </summary>
	internal sealed class PacketHeader
	{
		internal PacketHeader(int length)
		{
			this.length = length;
		}

		internal int GetLength()
		{
			return length;
		}

		private readonly int length;
	}
}
