using System;
namespace SelriNex.SphinxQL
{
	/// <summary>
	/// The server status word.
	/// </summary>
	[Flags]
	internal enum ServerStatus
	{
		HasMoreResults = 8
	}
}
