/*
 * Holds the decoded header of a query reply. Decode reads a ResultSetHeader from the packet and
 * copies its column count, sequence id, message and status into this class's own fields. The class
 * never reports completion.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Annotations;
using Expressions;
using Packets;

namespace ExpressionNodes;

internal sealed class QueryResult : ReplyBase
{
	internal const int InitialSequence = 0;

	internal QueryResult()
	{
		// This sets the base class's field. The hiding GetSequenceId reads this class's own field,
		// which only Decode sets.
		base.SetSequenceId(-1);
	}

	internal override void Decode(PacketReader reader)
	{
		var header = new ResultSetHeader();
		((IResponseHandler) header).Decode(reader);
		m_columnCount = header.GetColumnCount();
		SetSequenceId(header.GetSequenceId());
		SetMessage(header.GetMessage());
		SetStatus(header.GetStatus());
	}

	internal override ValueTask<IList<CellValue>> ReadRowsAsync(bool isAsync) => default;

	internal new int GetSequenceId() => m_sequenceId;

	private new void SetSequenceId(int value) => m_sequenceId = value;

	/// <summary>
	/// Hides the base flag getter and returns the decoded message.
	/// </summary>
	internal new string GetIsFinal() => m_message;

	private void SetMessage(string value) => m_message = value;

	internal ColumnFlags GetStatus() => m_status;

	private void SetStatus(ColumnFlags value) => m_status = value;

	internal override bool IsComplete() => false;

	internal override int ReadColumnCount() => m_columnCount;

	private int m_columnCount;
	private int m_sequenceId;
	private string m_message;
	private ColumnFlags m_status;
}
