/*
 * Version 2.0.2, the threshold the excerpt tests use for LoadFilesScattered.
 */
using System;
namespace SelriNex.NativeApi
{
	internal static class SphinxVersion
	{
		internal static readonly Version V202 = new Version(2, 0, 2);
	}
}
