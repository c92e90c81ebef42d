/*
 * Reads a little-endian short at startIndex: bytes 0x28, 0x04 give 1064.
 */
namespace SelriNex.SphinxQL
{
	internal static class EndianBitConverter
	{
		internal static short ReadInt16(byte[] value, int startIndex)
		{
			return (short)(value[startIndex] | value[startIndex + 1] << 8);
		}
	}
}
