/*
 * Turns the socket's Begin/End calls into tasks and builds packet reads on top of them.
 * ReceivePacketAsync reads a three-byte length, then loops through ReceiveAllAsync until that many
 * further bytes arrive.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
namespace SelriNex.SphinxQL
{
	internal static class SocketAsyncExtensions
	{
		internal static Task<int> SendAsync(this Socket socket, byte[] buffer)
		{
			TaskCompletionSource<int> taskCompletionSource = new TaskCompletionSource<int>();
			try
			{
				socket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, delegate(IAsyncResult ar)
				{
					try
					{
						int result = socket.EndSend(ar);
						taskCompletionSource.SetResult(result);
					}
					catch (Exception exception)
					{
						taskCompletionSource.SetException(exception);
					}
				}, null);
			}
			catch (Exception exception)
			{
				// A failure from BeginSend itself also goes into the task instead of being thrown.
				taskCompletionSource.SetException(exception);
			}
			return taskCompletionSource.Task;
		}

		internal static Task<int> ReceiveAsync(this Socket socket, byte[] buffer, int offset, int size, SocketFlags socketFlags)
		{
			TaskCompletionSource<int> taskCompletionSource = new TaskCompletionSource<int>();
			// Unlike SendAsync, an exception thrown by BeginReceive itself reaches the caller
			// directly.
			socket.BeginReceive(buffer, offset, size, socketFlags, delegate(IAsyncResult ar)
			{
				try
				{
					int result = socket.EndReceive(ar);
					taskCompletionSource.TrySetResult(result);
				}
				catch (Exception exception)
				{
					taskCompletionSource.TrySetException(exception);
				}
			}, null);
			return taskCompletionSource.Task;
		}

		internal static Task<byte[]> ReceivePacketAsync(this Socket socket)
		{
			byte[] buffer = new byte[4];
			return socket.ReceiveAllAsync(buffer, 0, 3).ContinueWith(delegate(Task<int> headerTask)
			{
				headerTask.GetAwaiter().GetResult();
				// Only three bytes were received, so buffer[3] is still zero and the four bytes
				// read as the length; one is added to cover the sequence byte.
				return BinaryReaderExtensions.ToInt32LittleEndian(buffer) + 1;
			}).ContinueWith(delegate(Task<int> lengthTask)
			{
				// For header 05 00 00 the length is 6, the buffer grows to 10, and bytes 3 to 8
				// are filled, leaving the last element zero.
				Array.Resize<byte>(ref buffer, lengthTask.GetAwaiter().GetResult() + buffer.Length);
				return socket.ReceiveAllAsync(buffer, 3, lengthTask.Result).ContinueWith(delegate(Task<int> bodyTask)
				{
					// Byte counts are not checked; GetResult only rethrows a fault.
					bodyTask.GetAwaiter().GetResult();
					return buffer;
				});
			}).Unwrap<byte[]>();
		}

		/// <summary>
		/// Receives until size bytes have come or the peer has closed, and gives their count; a
		/// receive's fault is passed on as it is.
		/// </summary>
		internal static Task<int> ReceiveAllAsync(this Socket socket, byte[] buffer, int offset, int size)
		{
			return socket.ReceiveAsync(buffer, offset, size, SocketFlags.None).ContinueWith(delegate(Task<int> receiveTask)
			{
				int received = receiveTask.GetAwaiter().GetResult();
				// For size 10 and a first read of 4, the call recurses at offset+4 for the
				// remaining 6 bytes and adds 4 to that count.
				if (received == 0 || received == size)
				{
					return Task.FromResult(received);
				}
				return socket.ReceiveAllAsync(buffer, offset + received, size - received).ContinueWith((Task<int> restTask) => received + restTask.GetAwaiter().GetResult());
			}).Unwrap<int>();
		}
	}
}
