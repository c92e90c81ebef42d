using System;
namespace SelriNex.SphinxQL
{
	/// <summary>
	/// What a System.Transactions enlistment commits or rolls back: one connection's transaction.
	/// </summary>
	internal interface CommitContext
	{
		Guid GetId();

		void Commit();

		void Rollback();
	}
}
