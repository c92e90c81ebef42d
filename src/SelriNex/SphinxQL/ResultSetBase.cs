/*
 * Base for result-set readers. Subclasses record the field count and a completion flag through the
 * protected setters and supply the row accessors; Execute calls GetRows until it returns null.
 */
using System.Collections.Generic;
using System.IO;
namespace SelriNex.SphinxQL
{
	internal abstract class ResultSetBase : SphinxPacketReader
	{
		protected ResultSetBase(BinaryReader reader) : base(reader)
		{
		}

		internal int GetFieldCount()
		{
			return fieldCount;
		}

		protected void SetFieldCount(int value)
		{
			fieldCount = value;
		}

		protected void SetCompleted(bool value)
		{
			completed = value;
		}

		internal abstract bool HasRows();

		internal abstract int GetColumnCount();

		internal abstract IList<RowData> GetRows();

		private int fieldCount;

		private bool completed;
	}
}
