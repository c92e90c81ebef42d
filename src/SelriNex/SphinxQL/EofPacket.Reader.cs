/*
 * Adds the constructor that passes the packet's reader to its base type.
 */
using System.IO;
namespace SelriNex.SphinxQL
{
	internal sealed partial class EofPacket
	{
		internal EofPacket(BinaryReader reader) : base(reader)
		{
		}
	}
}
