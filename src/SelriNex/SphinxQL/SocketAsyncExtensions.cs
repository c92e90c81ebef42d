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
				taskCompletionSource.SetException(exception);
			}
			return taskCompletionSource.Task;
		}

		internal static Task<int> ReceiveAsync(this Socket socket, byte[] buffer, int offset, int size, SocketFlags socketFlags)
		{
			TaskCompletionSource<int> taskCompletionSource = new TaskCompletionSource<int>(socket);
			socket.BeginReceive(buffer, offset, size, socketFlags, delegate(IAsyncResult ar)
			{
				try
				{
					int result = ((Socket)((TaskCompletionSource<int>)ar.AsyncState).Task.AsyncState).EndReceive(ar);
					taskCompletionSource.TrySetResult(result);
				}
				catch (Exception exception)
				{
					taskCompletionSource.TrySetException(exception);
				}
			}, taskCompletionSource);
			return taskCompletionSource.Task;
		}

		internal static Task<byte[]> ReceivePacketAsync(this Socket socket)
		{
			byte[] buffer = new byte[4];
			return socket.ReceiveAsync(buffer, 0, 3, SocketFlags.None).ContinueWith((Task<int> headerTask) => BinaryReaderExtensions.ToInt32LittleEndian(buffer) + 1).ContinueWith(delegate(Task<int> lengthTask)
			{
				Array.Resize<byte>(ref buffer, lengthTask.Result + buffer.Length);
				return socket.ReceiveAsync(buffer, 3, lengthTask.Result, SocketFlags.None).ContinueWith((Task<int> bodyTask) => buffer);
			}).Unwrap<byte[]>();
		}
	}
}
