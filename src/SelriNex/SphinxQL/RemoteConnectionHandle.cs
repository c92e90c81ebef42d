/*
 * Lets a transaction outcome commit or roll back a SphinxQL connection by sending COMMIT or
 * ROLLBACK. Deriving from MarshalByRefObject keeps calls made from another application domain
 * running against this instance.
 */
using System;
namespace SelriNex.SphinxQL
{
	internal sealed class RemoteConnectionHandle : MarshalByRefObject, CommitContext
	{
		internal RemoteConnectionHandle(SphinxQLConnection connection)
		{
			this.connection = connection;
		}

		Guid CommitContext.GetId()
		{
			return id;
		}

		void CommitContext.Commit()
		{
			connection.Execute("COMMIT");
		}

		void CommitContext.Rollback()
		{
			connection.Execute("ROLLBACK");
		}

		private readonly SphinxQLConnection connection;

		private readonly Guid id = Guid.NewGuid();
	}
}
