namespace SelriNex.SphinxQL
{
	internal static class EnumFlagHelper
	{
		internal static bool HasFlagSet(ColumnType value, ColumnType flag)
		{
			return (value & flag) == flag;
		}
	}
}
