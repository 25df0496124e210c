/*
 * Sends each XML log message as its OuterXml through a BinaryWriter over TCP. The constructor
 * connects at once; a SocketException on connect or an IOException on send drops the client and
 * starts a wait that Send respects before dialing again, so callers must be ready for Send to
 * throw IOException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace Minerex.Financial.Core.Logging.MessageSchema
{
	/// <summary>
	/// TCP client of the network log service. Each message goes out as one length-prefixed UTF-8
	/// string. After the link drops, the next send tries to reconnect once reconnectTimeout ms have
	/// passed, and counts the attempt.
	/// </summary>
	internal sealed class MsgWriter : IDisposable
	{
		private readonly IPEndPoint endPoint;
		private readonly int bufSize;
		private readonly int reconnectTimeout;
		private TcpClient client;
		private BinaryWriter writer;
		/// <summary>
		/// Starts at DateTime.MinValue, so a link lost without Drop is retried on the next Send at
		/// once.
		/// </summary>
		private DateTime nextAttempt;
		private int numReconnectAttempts;

		internal MsgWriter(IPEndPoint endPoint, int bufSize, int reconnectTimeout)
		{
			this.endPoint = endPoint;
			this.bufSize = bufSize;
			this.reconnectTimeout = reconnectTimeout;
			Connect();
		}

		internal bool IsConnected
		{
			get { return client != null && client.Connected; }
		}

		internal int NumReconnectAttempts
		{
			get { return numReconnectAttempts; }
		}

		internal void Send(XmlElement message)
		{
			if (!IsConnected)
			{
				// E.g. with reconnectTimeout 5000, sends within 5 s of a failure throw here
				// without touching the network.
				if (DateTime.Now < nextAttempt)
					throw new IOException("Not connected to the log service at " + endPoint);

				numReconnectAttempts++;
				Connect();
				if (!IsConnected)
					throw new IOException("Unable to reconnect to the log service at " + endPoint);
			}

			try
			{
				writer.Write(message.OuterXml);
				writer.Flush();
			}
			catch (IOException)
			{
				Drop();
				// Rethrown after Drop so the caller still learns this message was lost.
				throw;
			}
		}

		public void Dispose()
		{
			if (client != null)
				client.Close();
			client = null;
		}

		private void Connect()
		{
			try
			{
				client = new TcpClient(endPoint.AddressFamily);
				client.SendBufferSize = bufSize;
				client.Connect(endPoint);
				writer = new BinaryWriter(client.GetStream(), Encoding.UTF8);
			}
			catch (SocketException)
			{
				// Leaves client null, so IsConnected stays false until a later reconnect succeeds.
				Drop();
			}
		}

		private void Drop()
		{
			Dispose();
			nextAttempt = DateTime.Now.AddMilliseconds(reconnectTimeout);
		}
	}
}
