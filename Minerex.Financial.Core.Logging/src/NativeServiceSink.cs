/*
 * Sends each finished message as XML through a MsgWriter to a network endpoint; construction fails
 * with ApplicationException if no connection exists at startup.
 */
using System;
using System.Net;
using Minerex.Financial.Core.Logging.Common;
using Minerex.Financial.Core.Logging.MessageSchema;

namespace Minerex.Financial.Core.Logging
{
	internal class NativeServiceSink : NativeSink
	{
		private MsgWriter msgWriter;

		internal NativeServiceSink(
			string sinkName, 
			IPEndPoint ipEndPoint, 
			int bufSize, 
			int reconnectTimeout)
		: base(sinkName)
		{
			msgWriter = new MsgWriter(ipEndPoint, bufSize, reconnectTimeout);
			if (!msgWriter.IsConnected)
				throw new ApplicationException("Unable to initialize connection at startup:" + ipEndPoint.ToString());
		}
		
		public override void EndMessage()
		{
			if (curMessage == null) 
				return;

			// A failed send is logged with the writer's reconnect count and swallowed, so the
			// message is lost but the caller continues.
			try
			{
				msgWriter.Send(curMessage.ToXml());
			}
			catch(Exception ex)
			{
				string msg =  "Number of MessageWriter reconnects=" + msgWriter.NumReconnectAttempts.ToString();
				Utility.WriteError(ex, msg, LogApi.Singleton().ConfigSettings.ErrorLogFile);
			}
			curMessage = null;
		}


		/// <summary>
		/// Empty: each message is handed to the writer in EndMessage.
		/// </summary>
		public override void Flush()
		{
		}

		/// <summary>
		/// Disposes the base class and then the message writer
		/// </summary>
		public override void Dispose() 
		{ 
			base.Dispose();
			msgWriter.Dispose();
		}
		
	}
}
