using System.IO;
using System.Text;
namespace SelriNex.SphinxQL
{
	/// <summary>
	/// The body of a native API request, written by a subclass.
	/// </summary>
	internal abstract class PayloadBuilder
	{
		protected PayloadBuilder(Encoding encoding)
		{
			this.encoding = encoding;
		}

		protected abstract void WriteContent(SphinxBinaryWriter writer);

		internal byte[] GetBytes()
		{
			MemoryStream stream = new MemoryStream();
			using (SphinxBinaryWriter writer = new SphinxBinaryWriter(stream, this.encoding))
			{
				this.WriteContent(writer);
			}
			return stream.ToArray();
		}

		private readonly Encoding encoding;
	}
}
