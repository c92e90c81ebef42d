namespace SelriNex.SphinxQL
{
	/// <summary>
	/// The four-byte header of a packet: the second value is the payload length.
	/// </summary>
	internal sealed class SearchCounters
	{
		internal SearchCounters(int secondValue)
		{
			this.secondValue = secondValue;
		}

		internal int GetSecondValue()
		{
			return secondValue;
		}

		private readonly int secondValue;
	}
}
