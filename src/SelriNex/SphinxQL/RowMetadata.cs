/*
 * Immutable description of one result column: its position, name, .NET type, primary-key flag,
 * table and original names, and declared length. These are the same facts that FieldPacket's
 * accessors expose, and all of them are set once in the constructor.
 */
using System;
namespace SelriNex.SphinxQL
{
	internal sealed class RowMetadata
	{
		internal RowMetadata(int ordinal, string name, Type type, bool isPrimaryKey, string tableName, string originalTableName, string originalColumnName, int length)
		{
			this.ordinal = ordinal;
			this.name = name;
			this.type = type;
			this.isPrimaryKey = isPrimaryKey;
			this.tableName = tableName;
			this.originalTableName = originalTableName;
			this.originalColumnName = originalColumnName;
			this.length = length;
		}

		private readonly int ordinal;

		private readonly string name;

		private readonly Type type;

		private readonly bool isPrimaryKey;

		private readonly string tableName;

		private readonly string originalTableName;

		private readonly string originalColumnName;

		private readonly int length;
	}
}
