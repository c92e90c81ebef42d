/*
 * Speaks two protocols to one host. Open connects the mysql41 socket, reads the greeting, stores
 * the numeric prefix of its version and logs in with no user or password. Execute then reuses that
 * socket for each statement, so it needs Open first. BuildExcerpts opens a new native-API socket
 * per call on the port given to SetApiPort, and Commit and Rollback read the handle that
 * BeginTransaction stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SelriNex.NativeApi;
namespace SelriNex.SphinxQL
{
	/// <summary>
	/// A connection to searchd: SphinxQL statements on its mysql41 listener, and excerpts on its
	/// native listener of the same host.
	/// </summary>
	public sealed class SphinxQLConnection
	{
		public SphinxQLConnection(string host, int port)
		{
			this.host = host;
			this.port = port;
		}

		public void SetApiPort(int value)
		{
			apiPort = value;
		}

		public void Open()
		{
			this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			this.socket.Connect(this.host, this.port);
			this.reader = new BinaryReader(new NetworkStream(this.socket));
			HandshakePacket handshake = new HandshakePacket { reader = new BinaryReader(new MemoryStream(ReceivePacket())) };
			handshake.ReadPayload();
			string version = handshake.GetServerVersion();
			// Version needs at least major.minor: "2.2.11-id64-release" keeps "2.2.11" and gives
			// 2.2.11.
			this.serverVersion = new Version(new string(version.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()));
			MemoryStream login = new MemoryStream();
			using (BinaryWriter writer = new BinaryWriter(login))
			{
				// Capability word 0x200 | 0x8000 = 0x8200, written little-endian as the mysql41
				// login expects.
				writer.Write((int)(AuthMethod.Protocol41 | AuthMethod.SecureConnection));
				writer.Write(MaxPacketSize);
				writer.Write(handshake.GetCharacterSet());
				// 23 reserved zero bytes, then an empty null-terminated user name and a
				// zero-length auth response.
				writer.Write(new byte[23]);
				writer.Write((byte)0);
				writer.Write((byte)0);
			}
			Send(1, login.ToArray());
			byte[] reply = ReceivePacket();
			// The received packet still has its four-byte header, so index 4 is the first payload
			// byte; 0xFF there means the login was refused.
			if (reply[4] == ErrorMarker)
			{
				BinaryReader error = new BinaryReader(new MemoryStream(reply));
				ThrowError(error, BinaryReaderExtensions.ReadPacketHeader(error));
			}
		}

		/// <summary>
		/// Runs one statement and returns its rows, each a list of columns; a statement that
		/// returns no result set gives no rows.
		/// </summary>
		public IList<IList<RowData>> Execute(string statement)
		{
			List<IList<RowData>> rows = new List<IList<RowData>>();
			// Each command starts a new exchange at sequence 0; the payload is command byte 3
			// followed by the UTF-8 statement.
			Send(0, new[] { QueryCommand }.Concat(this.encoding.GetBytes(statement)).ToArray());
			PacketHeader header = BinaryReaderExtensions.ReadPacketHeader(this.reader);
			byte[] first = new byte[1];
			// Peeking leaves the byte in the socket, so the reader still sees it; this holds
			// because the BinaryReader wraps the bare NetworkStream and has read only the four
			// header bytes.
			this.socket.ReceiveAsync(first, 0, 1, SocketFlags.Peek).GetAwaiter().GetResult();
			if (first[0] == ErrorMarker)
			{
				ThrowError(this.reader, header);
			}
			// A leading 0 marks an OK packet, as after REPLACE; its body is read and discarded so
			// the next statement starts at a packet boundary.
			if (first[0] == 0)
			{
				this.reader.ReadBytes(header.GetLength());
				return rows;
			}
			ResultSetPacket result = new ResultSetPacket(this.reader, header, first[0], this.encoding);
			result.ReadPayload();
			for (IList<RowData> row = result.GetRows(); row != null; row = result.GetRows())
			{
				rows.Add(row);
			}
			result.CountRemainingRows();
			return rows;
		}

		/// <summary>
		/// Builds one excerpt a document through the native listener (see SetApiPort); Open reads
		/// the server version that the request depends on.
		/// </summary>
		public IList<string> BuildExcerpts(IList<string> documents, string index, string words, BuildExcerptsOptions options)
		{
			byte[] body = new ExcerptsRequest(documents, documents.Count, index, words, options, this.serverVersion, this.encoding).GetBytes();
			MemoryStream request = new MemoryStream();
			using (SphinxBinaryWriter writer = new SphinxBinaryWriter(request, this.encoding))
			{
				writer.Write(ApiProtocolVersion);
				// Command in the high 16 bits and its version in the low 16 bits: 1 << 16 | 0x104
				// = 0x00010104.
				writer.Write(ExcerptCommand << 16 | ExcerptCommandVersion);
				writer.Write(body.Length);
				writer.Write(body);
			}
			using (Socket api = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
			{
				api.Connect(this.host, this.apiPort);
				api.SendAsync(request.ToArray()).GetAwaiter().GetResult();
				BinaryReader response = new BinaryReader(new NetworkStream(api));
				// Four bytes are skipped first. Then come a big-endian status, a skipped 16-bit
				// word and the reply length, and the whole reply is buffered before parsing.
				response.ReadInt32();
				int status = IPAddress.NetworkToHostOrder(response.ReadInt16());
				response.ReadInt16();
				BinaryReader reply = new BinaryReader(new MemoryStream(response.ReadBytes(IPAddress.NetworkToHostOrder(response.ReadInt32()))));
				if (status != ApiOk)
				{
					// Any non-zero status throws, with the reply's first string as the message.
					throw new SphinxQLException(ReadApiString(reply));
				}
				return documents.Select(document => ReadApiString(reply)).ToList();
			}
		}

		/// <summary>
		/// Begins a transaction enlisted through TransactionProxy; the server's BEGIN is sent only
		/// once the enlistment has succeeded.
		/// </summary>
		public void BeginTransaction()
		{
			RemoteConnectionHandle handle = new RemoteConnectionHandle(this);
			// A throw from the proxy also leaves the transaction field unchanged.
			TransactionProxy.GetProxy().BeginTransaction(handle);
			Execute("BEGIN");
			this.transaction = handle;
		}

		public void CommitTransaction()
		{
			// Needs a prior successful BeginTransaction; until then transaction is null and this
			// throws NullReferenceException.
			TransactionProxy.GetProxy().CommitTransaction(this.transaction.GetId());
		}

		public void RollbackTransaction()
		{
			TransactionProxy.GetProxy().RollbackTransaction(this.transaction.GetId());
		}

		public void Close()
		{
			this.socket.Close();
		}

		private void Send(byte sequence, byte[] payload)
		{
			// Length in the low 24 bits and sequence in the top byte; on a little-endian host a
			// 5-byte payload at sequence 1 is sent as 05 00 00 01.
			byte[] packet = BitConverter.GetBytes(payload.Length | sequence << 24).Concat(payload).ToArray();
			this.socket.SendAsync(packet).GetAwaiter().GetResult();
		}

		private byte[] ReceivePacket()
		{
			return this.socket.ReceivePacketAsync().GetAwaiter().GetResult();
		}

		private string ReadApiString(BinaryReader source)
		{
			return this.encoding.GetString(source.ReadBytes(IPAddress.NetworkToHostOrder(source.ReadInt32())));
		}

		private static void ThrowError(BinaryReader source, PacketHeader header)
		{
			// Consumes the 0xFF marker so ErrorPacket starts at the error code; the header length
			// still counts that byte.
			source.ReadByte();
			ErrorPacket error = new ErrorPacket { reader = source };
			error.SetHeader(header);
			error.ReadPayload();
			throw new SphinxQLException(error.GetMessage());
		}

		private const byte QueryCommand = 3;

		private const byte ErrorMarker = 0xFF;

		private const int MaxPacketSize = 0xFFFFFF;

		private const int ApiProtocolVersion = 1;

		private const int ExcerptCommand = 1;

		private const int ExcerptCommandVersion = 0x104;

		private const int ApiOk = 0;

		private readonly string host;

		private readonly int port;

		private readonly Encoding encoding = Encoding.UTF8;

		private int apiPort;

		private Socket socket;

		private BinaryReader reader;

		private Version serverVersion;

		private CommitContext transaction;
	}
}
