namespace SelriNex.SphinxQL
{
	/// <summary>
	/// One column of a row: its name and its value, typed after the column's wire type.
	/// </summary>
	public sealed class RowData
	{
		public string GetColumnName()
		{
			return columnName;
		}

		internal void SetColumnName(string value)
		{
			columnName = value;
		}

		internal void SetColumnType(MySqlType value)
		{
			columnType = value;
		}

		public object GetValue()
		{
			return value;
		}

		internal void SetValue(object value)
		{
			this.value = value;
		}

		internal void SetIsSet(bool value)
		{
			isSet = value;
		}

		private string columnName;

		private MySqlType columnType;

		private object value;

		private bool isSet;
	}
}
