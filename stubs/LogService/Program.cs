// Stand-in for the network log service that the TdlsNetwork sink sends to, which can't be had
// here. It listens on the TCP port given on its command line (on this machine only), reads the
// length-prefixed messages that the sink's MsgWriter sends and prints each one on its own line.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public static class LogService
{
	public static void Main(string[] args)
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
		listener.Start();
		Serve(listener, Console.Out);
	}

	/// <summary>
	/// Takes each connection on a thread of its own and prints its messages until it closes.
	/// </summary>
	public static void Serve(TcpListener listener, TextWriter output)
	{
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() =>
			{
				using (BinaryReader reader = new BinaryReader(client.GetStream()))
				{
					try
					{
						while (true)
						{
							string message = reader.ReadString();
							lock (output)
							{
								output.WriteLine(message);
								output.Flush();
							}
						}
					}
					catch (EndOfStreamException)
					{
					}
				}
			}) { IsBackground = true }.Start();
		}
	}
}
