/*
 * Decodes one column definition and exposes its parts through accessor methods. ReadPayload first
 * reads the header, then copies exactly that many payload bytes into a private buffer and parses
 * from that buffer. As a result, any fields it does not read are dropped with the buffer, and the
 * shared reader stops at the next packet. ClrType maps the wire type code to a .NET type.
 */
using System;
using System.IO;
using System.Text;
namespace SelriNex.SphinxQL
{
	/// <summary>
	/// One column definition of a result set: catalog, schema, table, original table, name and
	/// original name as length-encoded strings, then the fixed part (charset, length, type).
	/// </summary>
	internal sealed class FieldPacket : SphinxPacketReader
	{
		internal FieldPacket(BinaryReader reader) : base(reader)
		{
		}

		internal override void ReadPayload()
		{
			this.ReadHeader();
			using (BinaryReader payload = new BinaryReader(new MemoryStream(this.reader.ReadBytes(this.GetHeader().GetLength()))))
			{
				// The first two strings are read only to move past them.
				BinaryReaderExtensions.ReadString(payload, Encoding.UTF8);
				BinaryReaderExtensions.ReadString(payload, Encoding.UTF8);
				this.tableName = BinaryReaderExtensions.ReadString(payload, Encoding.UTF8);
				this.originalTableName = BinaryReaderExtensions.ReadString(payload, Encoding.UTF8);
				this.columnName = BinaryReaderExtensions.ReadString(payload, Encoding.UTF8);
				this.originalColumnName = BinaryReaderExtensions.ReadString(payload, Encoding.UTF8);
				// Three bytes precede the column length: the fixed part's length byte and the
				// two-byte character set.
				payload.ReadBytes(3);
				this.columnLength = payload.ReadInt32();
				this.columnType = (MySqlType)payload.ReadByte();
			}
		}

		protected override void TraceDebug(string message)
		{
		}

		internal string ColumnName()
		{
			return columnName;
		}

		internal MySqlType ColumnType()
		{
			return columnType;
		}

		internal Type ClrType()
		{
			switch (columnType)
			{
			case MySqlType.Long:
				return typeof(long);
			case MySqlType.Float:
				return typeof(float);
			case MySqlType.String:
				return typeof(string);
			// LongLong, Decimal and any unlisted code all fall here and give decimal, which is why
			// the tests expect id as a decimal.
			default:
				return typeof(decimal);
			}
		}

		internal string TableName()
		{
			return tableName;
		}

		internal string OriginalTableName()
		{
			return originalTableName;
		}

		internal string OriginalColumnName()
		{
			return originalColumnName;
		}

		internal int ColumnLength()
		{
			return columnLength;
		}

		private string columnName;

		private MySqlType columnType;

		private string tableName;

		private string originalTableName;

		private string originalColumnName;

		private int columnLength;
	}
}
