/*
 * Serves as the base for reply handlers: subclasses report completion, report a column count and
 * read rows, while the base stores a sequence id and a final flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Annotations;
using Expressions;

namespace Packets;

internal abstract partial class ReplyBase : IResponseHandler
{
	internal abstract bool IsComplete();

	internal abstract int ReadColumnCount();

	internal abstract ValueTask<IList<CellValue>> ReadRowsAsync(bool isAsync);

	internal int GetSequenceId() => m_sequenceId;

	internal void SetSequenceId(int value) => m_sequenceId = value;

	internal bool GetIsFinal() => m_isFinal;

	internal void SetIsFinal(bool value) => m_isFinal = value;

	private int m_sequenceId;
	private bool m_isFinal;
}
