namespace SelriNex.SphinxQL
{
	/// <summary>
	/// The wire's column type codes.
	/// </summary>
	internal enum MySqlType
	{
		Decimal = 0,
		Long = 3,
		Float = 4,
		LongLong = 8,
		String = 254
	}
}
