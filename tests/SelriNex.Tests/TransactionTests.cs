/*
 * Drives a connection's transaction handle directly, sending BEGIN by hand. It also checks that a
 * TransactionProxy enlistment which throws leaves the proxy's static transactions table empty.
 */
using System;
using System.Collections;
using System.Reflection;
using SelriNex.SphinxQL;
using Xunit;
namespace SelriNex.Tests
{
	public class TransactionTests
	{
		[Fact]
		public void HandleRollbackDropsTheInsertAndCommitKeepsIt()
		{
			SphinxQLConnection connection = Searchd.Open();
			CommitContext handle = new RemoteConnectionHandle(connection);
			connection.Execute("BEGIN");
			connection.Execute("REPLACE INTO docs (id, gid, content) VALUES (301, 1, 'rolledback')");
			handle.Rollback();
			Assert.Empty(connection.Execute("SELECT id FROM docs WHERE MATCH('rolledback')"));

			connection.Execute("BEGIN");
			connection.Execute("REPLACE INTO docs (id, gid, content) VALUES (302, 1, 'committed')");
			handle.Commit();
			// A second connection sees the committed row, so the commit reached the server and not
			// only this session.
			SphinxQLConnection other = Searchd.Open();
			Assert.Single(other.Execute("SELECT id FROM docs WHERE MATCH('committed')"));
			other.Close();
			connection.Close();
		}

		[Fact]
		public void BeginThatFailsUnderMonoKeepsNoTransaction()
		{
			SphinxQLConnection connection = Searchd.Open();
			Assert.Throws<NotImplementedException>(() => new TransactionProxy().BeginTransaction(new RemoteConnectionHandle(connection)));
			connection.Close();
			// The table is private, so reflection reads it; after the failed begin it must hold
			// nothing.
			Assert.Empty((IDictionary)typeof(TransactionProxy).GetField("transactions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
		}
	}
}
