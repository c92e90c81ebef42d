/*
 * True only when all bits of flag are set: 10 and 8 give true.
 */
namespace SelriNex.SphinxQL
{
	internal static class EnumFlagHelper
	{
		internal static bool HasFlagSet(ServerStatus value, ServerStatus flag)
		{
			return (value & flag) == flag;
		}
	}
}
