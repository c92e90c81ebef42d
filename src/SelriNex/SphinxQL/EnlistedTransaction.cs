/*
 * Pairs a connection's CommitContext with a System.Transactions CommittableTransaction, so the
 * transaction and the connection's id can be looked up together; both are fixed at construction.
 */
using System;
using System.Transactions;
namespace SelriNex.SphinxQL
{
	internal sealed class EnlistedTransaction
	{
		internal EnlistedTransaction(CommitContext context, CommittableTransaction transaction)
		{
			this.context = context;
			this.transaction = transaction;
		}

		internal Guid GetId()
		{
			return context.GetId();
		}

		internal CommittableTransaction GetTransaction()
		{
			return transaction;
		}

		private readonly CommitContext context;

		private readonly CommittableTransaction transaction;
	}
}
