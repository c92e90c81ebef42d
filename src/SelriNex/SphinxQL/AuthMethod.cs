using System;
namespace SelriNex.SphinxQL
{
	/// <summary>
	/// Capability flags of the greeting and the login.
	/// </summary>
	[Flags]
	internal enum AuthMethod
	{
		Protocol41 = 0x200,
		SecureConnection = 0x8000
	}
}
