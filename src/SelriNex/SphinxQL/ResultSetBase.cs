using System.Collections.Generic;
using System.IO;
namespace SelriNex.SphinxQL
{
	internal abstract class ResultSetBase : SphinxPacketReader
	{
		protected ResultSetBase(BinaryReader reader) : base(reader)
		{
		}

		internal int GetPosition()
		{
			return position;
		}

		protected void SetPosition(int value)
		{
			position = value;
		}

		protected void SetCompleted(bool value)
		{
			completed = value;
		}

		internal abstract bool HasRows();

		internal abstract int GetColumnCount();

		internal abstract IList<RowData> GetRows();

		private int position;

		private bool completed;
	}
}
