/*
 * Tests run either against a live searchd through Searchd.Open or against a scripted loopback
 * server through OpenAgainst, which lets a test dictate the handshake bytes. One case feeds bytes
 * straight into an ErrorPacket to check how it parses the code and message.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelriNex.SphinxQL;
using Xunit;
namespace SelriNex.Tests
{
	public class ConnectionTests
	{
		[Fact]
		public void SelectReturnsTypedValuesOfInsertedDocuments()
		{
			SphinxQLConnection connection = Searchd.Open();
			Assert.Empty(connection.Execute("REPLACE INTO docs (id, gid, score, title, content) VALUES (101, 10, 1.5, 'first', 'typed alpha'), (102, 20, 2.25, 'second', 'typed beta')"));
			var rows = connection.Execute("SELECT id, gid, score, title FROM docs WHERE MATCH('typed') ORDER BY id ASC");
			connection.Close();

			Assert.Equal(2, rows.Count);
			Assert.Equal(new[] { "id", "gid", "score", "title" }, rows[0].Select(column => column.GetColumnName()));
			// The expected types are decimal for id, long for gid, float for score and string for
			// title.
			Assert.Equal(new object[] { 101m, 10L, 1.5f, "first" }, rows[0].Select(column => column.GetValue()));
			Assert.Equal(new object[] { 102m, 20L, 2.25f, "second" }, rows[1].Select(column => column.GetValue()));
		}

		[Fact]
		public void RefusedStatementGivesTheServerMessageAndTheConnectionGoesOn()
		{
			SphinxQLConnection connection = Searchd.Open();
			SphinxQLException error = Assert.Throws<SphinxQLException>(() => connection.Execute("SELECT * FROM nosuchindex"));
			Assert.Equal("unknown local index 'nosuchindex' in search request", error.Message);
			// This succeeds only if the refused statement's error packet was read to its end.
			Assert.Single(connection.Execute("SELECT COUNT(*) FROM docs"));
			connection.Close();
		}

		[Fact]
		public void UnlicensedSelectStopsAtFiveRowsAndTheNextStatementWorks()
		{
			SphinxQLConnection connection = Searchd.Open();
			connection.Execute("REPLACE INTO docs (id, gid, content) VALUES (111, 1, 'capped'), (112, 1, 'capped'), (113, 1, 'capped'), (114, 1, 'capped'), (115, 1, 'capped'), (116, 1, 'capped'), (117, 1, 'capped')");
			// Seven rows match, yet five come back, while COUNT(*) still reports seven as a long.
			Assert.Equal(5, connection.Execute("SELECT id FROM docs WHERE MATCH('capped')").Count);
			Assert.Equal(7L, connection.Execute("SELECT COUNT(*) FROM docs WHERE MATCH('capped')")[0][0].GetValue());
			connection.Close();
		}

		[Fact]
		public void GreetingThatArrivesInTwoPiecesIsReadWhole()
		{
			// Protocol byte 10, the null-terminated version, fifteen zero bytes, a character-set
			// byte, then 28 zero bytes.
			byte[] greeting = new byte[] { 10 }.Concat(Encoding.UTF8.GetBytes("2.2.11-id64-release\0")).Concat(new byte[4 + 8 + 1 + 2]).Concat(new byte[] { 0x21 }).Concat(new byte[2 + 26]).ToArray();
			SphinxQLConnection connection = OpenAgainst(socket =>
			{
				// Three length bytes, sequence 0 and the first two greeting bytes, then a pause,
				// so Open must wait for the rest of the packet.
				socket.Send(BitConverter.GetBytes(greeting.Length).Take(3).Concat(new byte[1]).Concat(greeting.Take(2)).ToArray());
				Thread.Sleep(500);
				socket.Send(greeting.Skip(2).ToArray());
				socket.Receive(new byte[256]);
				// OK reply with length 7, sequence 2 and a payload starting with 0, so Open sees
				// no error.
				socket.Send(new byte[] { 7, 0, 0, 2, 0, 0, 0, 2, 0, 0, 0 });
			});
			connection.Close();
		}

		[Fact]
		public void ResetBeforeTheGreetingGivesTheSocketError()
		{
			// Linger on with zero timeout makes closing the accepted socket send a reset, which
			// reaches Open as an unwrapped SocketException.
			SocketException error = Assert.Throws<SocketException>(() => OpenAgainst(socket => socket.LingerState = new LingerOption(true, 0)));
			Assert.Equal(SocketError.ConnectionReset, error.SocketErrorCode);
		}

		private static SphinxQLConnection OpenAgainst(Action<Socket> server)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			// Listening starts before the client connects, so the connection queues even if the
			// task has not reached AcceptSocket; port 0 lets the system choose a free port.
			listener.Start();
			Task.Run(() =>
			{
				using (Socket socket = listener.AcceptSocket())
				{
					server(socket);
				}
			});
			SphinxQLConnection connection = new SphinxQLConnection("localhost", ((IPEndPoint)listener.LocalEndpoint).Port);
			connection.Open();
			listener.Stop();
			return connection;
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ErrorPacketReadsCodeAndMessageWithOrWithoutTrailingZero(bool trailingZero)
		{
			// 0x28, 0x04 is 1064 little-endian; "#42000" precedes the message and is not part of
			// it.
			byte[] payload = new byte[] { 0x28, 0x04 }.Concat(Encoding.UTF8.GetBytes("#42000bad query")).Concat(trailingZero ? new byte[] { 0 } : new byte[0]).ToArray();
			ErrorPacket packet = new ErrorPacket { reader = new BinaryReader(new MemoryStream(payload)) };
			// The length is one more than the payload, matching a real packet whose 0xFF marker
			// ThrowError has already consumed.
			packet.SetHeader(new PacketHeader(payload.Length + 1));
			packet.ReadPayload();
			Assert.Equal("bad query", packet.GetMessage());
			Assert.Equal(1064, packet.GetErrorCode());
		}
	}
}
