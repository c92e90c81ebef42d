/*
 * Only Write(int) and Write(string) are overridden, so bytes and byte arrays pass unchanged. A
 * string's prefix goes through the big-endian Write(int), so "fox" becomes 00 00 00 03 followed by
 * three bytes.
 */
using System.IO;
using System.Net;
using System.Text;
namespace SelriNex.SphinxQL
{
	/// <summary>
	/// Writes the native API's big-endian integers and length-prefixed strings.
	/// </summary>
	internal sealed class SphinxBinaryWriter : BinaryWriter
	{
		internal SphinxBinaryWriter(Stream output, Encoding encoding) : base(output, encoding)
		{
			this.encoding = encoding;
		}

		public override void Write(int value)
		{
			base.Write(IPAddress.HostToNetworkOrder(value));
		}

		public override void Write(string value)
		{
			byte[] bytes = this.encoding.GetBytes(value);
			this.Write(bytes.Length);
			this.Write(bytes);
		}

		private readonly Encoding encoding;
	}
}
