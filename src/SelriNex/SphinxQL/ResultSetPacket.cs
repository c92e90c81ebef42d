/*
 * Reads a result set from the stream in stages: column definitions, their metadata, the
 * end-of-columns marker, then a look-ahead packet that shows whether rows exist. GetRows then
 * returns one row per call as typed column values. The first row comes from the look-ahead buffer
 * and each later row from a freshly read packet, until an end packet sets isEof. Both end packets
 * also set the completed state from the server's more-results flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using SelriNex.NativeApi;
namespace SelriNex.SphinxQL
{
	internal sealed class ResultSetPacket : ResultSetBase
	{
		internal ResultSetPacket(BinaryReader reader, PacketHeader header, int fieldCount, Encoding encoding) : base(reader)
		{
			this.encoding = encoding;
			SetHeader(header);
			SetFieldCount(fieldCount);
		}

		internal IList<RowMetadata> GetMetadata()
		{
			return metadata;
		}

		internal IList<FieldPacket> GetColumnDefinitions()
		{
			return columns;
		}

		private void SetColumnDefinitions(IList<FieldPacket> value)
		{
			columns = value;
		}

		internal override bool HasRows()
		{
			return hasRows;
		}

		internal override int GetColumnCount()
		{
			return -1;
		}

		internal override void ReadPayload()
		{
			// Skips one leading byte; the column count comes from the constructor instead.
			this.reader.ReadByte();
			ReadColumnDefinitions();
			BuildMetadata();
			ReadEndOfColumns();
			CheckForRows();
		}

		internal override IList<RowData> GetRows()
		{
			IList<RowData> result;
			try
			{
				// Returns null once the end packet has been seen, or, without a valid license,
				// after five rows.
				bool flag = this.isEof || (!LicenseValidator.IsLicensed() && this.rowsRead >= 5);
				if (flag)
				{
					IList<RowData> list = null;
					result = list;
				}
				else
				{
					// The first row already sits in rowBuffer from CheckForRows, so no packet is
					// read for it.
					if (!this.firstRowReturned)
					{
						this.firstRowReturned = true;
						result = this.ReadRow();
					}
					else
					{
						this.ReadNextPacket();
						result = this.ReadRow();
					}
				}
			}
			catch (IOException innerException)
			{
				throw new SphinxQLException("Failed to get the next data row", innerException);
			}

			return result;
		}

		internal int CountRemainingRows()
		{
			// Reads up to the end packet and counts rows not yet read; the buffered look-ahead row
			// is not counted. With rows A, B and C before the end and A still unreturned, the
			// result is 2, and afterwards GetRows returns null.
			int count = 0;
			while (!this.isEof)
			{
				this.ReadNextPacket();
				if (!this.isEof)
				{
					count++;
				}
			}

			return count;
		}

		protected override void TraceDebug(string message)
		{
		}
		
		private IList<RowData> ReadRow()
		{
			IList<RowData> result;
			if (this.isEof)
			{
				result = null;
			}
			else
			{
				List<RowData> list = new List<RowData>();
				using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(this.rowBuffer)))
				{
					for (int i = 0; i < this.GetColumnDefinitions().Count; i++)
					{
						RowData rowData = new RowData();
						rowData.SetColumnName(this.GetColumnDefinitions()[i].ColumnName());
						rowData.SetColumnType(this.GetColumnDefinitions()[i].ColumnType());
						// A null string stands for SQL NULL and skips type parsing.
						string text = BinaryReaderExtensions.ReadString(binaryReader, this.encoding);
						if (text != null)
						{
							try
							{
								// Text is parsed with the invariant culture, so "1.5" reads the
								// same under any locale; column types outside this switch throw.
								switch (this.GetColumnDefinitions()[i].ColumnType())
								{
								case MySqlType.Decimal:
									rowData.SetValue(decimal.Parse(text, CultureInfo.InvariantCulture));
									break;
								case MySqlType.Long:
									rowData.SetValue(long.Parse(text, CultureInfo.InvariantCulture));
									break;
								// Parsed as decimal, so values past long's range, such as
								// 18446744073709551615, still fit.
								case MySqlType.LongLong:
									rowData.SetValue(decimal.Parse(text, CultureInfo.InvariantCulture));
									break;
								case MySqlType.Float:
									rowData.SetValue(float.Parse(text, CultureInfo.InvariantCulture));
									break;
								case MySqlType.String:
									rowData.SetValue(text);
									break;
								default:
									throw new ArgumentOutOfRangeException(string.Empty, "Unknown MySQL data type when mapping value to CLR type");
								}
							}
							catch (FormatException innerException)
							{
								throw new SphinxQLException(string.Format("The value: {0}, is not valid for the type: {1}", text, rowData.GetColumnName()), innerException);
							}
						}
						else
						{
							rowData.SetValue(null);
							rowData.SetIsSet(true);
						}
						list.Add(rowData);
					}
					// Incremented for each returned row; the license cap above checks this count.
					this.rowsRead++;
					result = list;
				}
			}
			return result;
		}
		
		private void CheckForRows()
		{
			this.ReadNextPacket();
			if (this.isEof)
			{
				this.hasRows = false;
			}
			else
			{
				this.hasRows = true;
			}
		}
		
		private void ReadNextPacket()
		{
			PacketHeader header = BinaryReaderExtensions.ReadPacketHeader(this.reader);
			this.rowBuffer = this.reader.ReadBytes(header.GetLength());
			// A first byte of 254 marks an end packet, which is then decoded from the same bytes.
			if (this.rowBuffer[0] == 254)
			{
				this.isEof = true;
				EofPacket eofPacket = EofPacket.Parse(header, this.rowBuffer);
				this.SetCompleted(EnumFlagHelper.HasFlagSet(eofPacket.GetStatus(), ServerStatus.HasMoreResults));
			}
		}
		
		private void BuildMetadata()
		{
			this.metadata = new List<RowMetadata>(this.GetColumnDefinitions().Count);
			int ordinal = 0;
			for (int i = 0; i < this.GetColumnDefinitions().Count; i++)
			{
				FieldPacket field = this.GetColumnDefinitions()[i];
				// Ordinals run from 0, and only the first column is flagged as primary key.
				bool isPrimaryKey = i == 0;
				this.metadata.Add(new RowMetadata(ordinal++, field.ColumnName(), field.ClrType(), isPrimaryKey, field.TableName(), field.OriginalTableName(), field.OriginalColumnName(), field.ColumnLength()));
			}
		}

		private void ReadColumnDefinitions()
		{
			this.SetColumnDefinitions(new List<FieldPacket>(this.GetFieldCount()));
			// Each FieldPacket consumes its own packet from the shared reader, so definitions are
			// read in column order.
			for (int i = 0; i < this.GetFieldCount(); i++)
			{
				FieldPacket field = new FieldPacket(this.reader);
				field.ReadPayload();
				this.GetColumnDefinitions().Add(field);
			}
		}
		
		private void ReadEndOfColumns()
		{
			EofPacket eofPacket = new EofPacket(this.reader);
			eofPacket.ReadPayload();
			this.SetCompleted(EnumFlagHelper.HasFlagSet(eofPacket.GetStatus(), ServerStatus.HasMoreResults));
		}

		
		private readonly Encoding encoding;

		private bool hasRows;

		private byte[] rowBuffer;

		private bool isEof;

		private bool firstRowReturned;

		private int rowsRead;

		private IList<RowMetadata> metadata;

		private IList<FieldPacket> columns;
	}
}
