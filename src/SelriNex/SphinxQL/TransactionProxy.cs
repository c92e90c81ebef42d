/*
 * Connects System.Transactions to SphinxQL connections from a separate application domain that
 * GetProxy creates once. BeginTransaction creates a committable transaction, enlists a notifier
 * that forwards commit, rollback and in-doubt outcomes to a CommitContext, and returns the
 * transaction's propagation token. CommitTransaction and RollbackTransaction later finish it by
 * id. When these methods are called through GetProxy's instance, the static dictionary used is the
 * one in the proxy's domain.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Lifetime;
using System.Transactions;
namespace SelriNex.SphinxQL
{
	internal sealed class TransactionProxy : MarshalByRefObject
	{
		public byte[] BeginTransaction(CommitContext context)
		{
			EnlistedTransaction transaction = new EnlistedTransaction(context, new CommittableTransaction());
			// The token lets its holder rebuild the same transaction; the notifier is enlisted on
			// the copy rebuilt from it.
			byte[] transmitterPropagationToken = TransactionInterop.GetTransmitterPropagationToken(transaction.GetTransaction());
			Transaction transactionFromTransmitterPropagationToken = TransactionInterop.GetTransactionFromTransmitterPropagationToken(transmitterPropagationToken);
			transactionFromTransmitterPropagationToken.EnlistVolatile(new TransactionProxy.EnlistmentNotifier(context), EnlistmentOptions.None);
			// Dictionary.Add throws if the id is already present.
			TransactionProxy.transactions.Add(transaction.GetId(), transaction);
			return transmitterPropagationToken;
		}

		public void CommitTransaction(Guid id)
		{
			// An unknown id does nothing; a known one is committed, disposed and removed.
			EnlistedTransaction transaction = TransactionProxy.FindTransaction(id);
			if (transaction != null)
			{
				transaction.GetTransaction().Commit();
				transaction.GetTransaction().Dispose();
				TransactionProxy.transactions.Remove(id);
			}
		}

		public void RollbackTransaction(Guid id)
		{
			EnlistedTransaction transaction = TransactionProxy.FindTransaction(id);
			if (transaction != null)
			{
				transaction.GetTransaction().Rollback();
				transaction.GetTransaction().Dispose();
				TransactionProxy.transactions.Remove(id);
			}
		}

		public static TransactionProxy GetProxy()
		{
			if (TransactionProxy.instance == null)
			{
				// The new domain copies this domain's evidence and setup; the ClientSponsor renews
				// the remote object's lease so it is not disconnected when the lease runs out.
				AppDomain appDomain = AppDomain.CreateDomain("SelriNexProxy", AppDomain.CurrentDomain.Evidence, AppDomain.CurrentDomain.SetupInformation);
				TransactionProxy.instance = (TransactionProxy)appDomain.CreateInstanceAndUnwrap(typeof(TransactionProxy).Assembly.FullName, typeof(TransactionProxy).FullName);
				TransactionProxy.sponsor = new ClientSponsor();
				TransactionProxy.sponsor.Register(TransactionProxy.instance);
			}
			return TransactionProxy.instance;
		}

		private static EnlistedTransaction FindTransaction(Guid id)
		{
			EnlistedTransaction result;
			if (TransactionProxy.transactions.ContainsKey(id))
			{
				result = TransactionProxy.transactions[id];
			}
			else
			{
				result = null;
			}
			return result;
		}

		private static readonly Dictionary<Guid, EnlistedTransaction> transactions = new Dictionary<Guid, EnlistedTransaction>();

		private static TransactionProxy instance;

		private static ClientSponsor sponsor;

		private sealed class EnlistmentNotifier : IEnlistmentNotification, ISinglePhaseNotification
		{
			public EnlistmentNotifier(CommitContext context)
			{
				this.context = context;
			}

			public void SinglePhaseCommit(SinglePhaseEnlistment enlistment)
			{
				this.context.Commit();
				enlistment.Committed();
			}

			public void Prepare(PreparingEnlistment enlistment)
			{
				// Votes prepared without doing any work; the actual COMMIT is sent in Commit or
				// SinglePhaseCommit.
				enlistment.Prepared();
			}

			public void Commit(Enlistment enlistment)
			{
				this.context.Commit();
				enlistment.Done();
			}

			public void Rollback(Enlistment enlistment)
			{
				this.context.Rollback();
				enlistment.Done();
			}

			public void InDoubt(Enlistment enlistment)
			{
				// An in-doubt outcome is handled as a rollback.
				this.context.Rollback();
				enlistment.Done();
			}

			private readonly CommitContext context;
		}
	}
}
