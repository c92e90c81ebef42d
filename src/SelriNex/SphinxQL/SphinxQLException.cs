using System;
namespace SelriNex.SphinxQL
{
	/// <summary>
	/// A statement or an excerpt request that the server refused, or a reply that could not be read.
	/// </summary>
	public sealed class SphinxQLException : Exception
	{
		public SphinxQLException(string message) : base(message)
		{
		}

		public SphinxQLException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
