/*
 * Builds Message objects from sink calls. Each Start method replaces curMessage with a new message
 * of the matching kind. The Add overloads and SetEndTime then write into that current message,
 * turning enum, int and double values into strings first. When no message is current, Add and
 * SetEndTime return without effect. EndMessage, Flush and Dispose stay the base no-ops unless a
 * derived sink overrides them.
 */
using System;
using System.Runtime.InteropServices;

using Minerex.Financial.Core.Logging.MessageSchema;
using Minerex.Financial.Core.Logging.Common;

namespace Minerex.Financial.Core.Logging
{
	internal abstract class NativeSink : LogSink
	{
		protected Message curMessage=null;
		internal NativeSink(string sinkName) : base(sinkName){ } 
		
		public override void StartEventMessage(Guid msgId, Enum eventCode, string eventCodeStr,
									Category category, DateTime startTime, Guid tranId, string procId)
		{
			// The eventCode enum itself is not stored; only its string form and the category cast
			// to uint go into the message.
			curMessage = new EventMessage(msgId, eventCodeStr, (uint)category, startTime, tranId, procId);
		}

		public override void StartEventMessage(Guid msgId, Enum eventCode, string eventCodeStr, 
			Category category, DateTime startTime, Guid tranId, string procId, Guid previousId)
		{
			curMessage = new EventMessage(msgId, eventCodeStr, (uint)category, startTime, tranId, procId, previousId);
		}
	

		public override void StartEndTimeMessage(Enum eventCode, string eventCodeStr, Guid msgId)
		{
			// Only the id is kept; both event code arguments are ignored here.
			curMessage = new SetEndTimeMessage(msgId);
		}
			
		public override void StartProcessMessage(string msgId, DateTime startTime)
		{
			curMessage = new ProcessMessage(msgId, startTime);
		}

		public override void StartGapMessage(Guid msgId, int gapCount, DateTime gapTime, string procId)
		{
			curMessage = new GapMessage(msgId, gapCount, gapTime, procId);
		}
		
		public override void StartMessage(ILogEvent eventObj, string procId, DateTime startTime)
		{
			// Reset first so that an event which is neither a TransactionEvent nor a SessionEvent
			// leaves no current message. The following Add calls are then dropped instead of
			// landing in the previous message.
			curMessage = null;
			// TransactionEvent is tested first, so an object that is both kinds becomes a
			// TransactionMessage.
			if (eventObj is TransactionEvent)
			{
				TransactionEvent ctxEvent = (TransactionEvent)eventObj;
				curMessage = new TransactionMessage(ctxEvent.SessionId, ctxEvent.TransactionId, startTime);
			}
			else if (eventObj is SessionEvent)
			{
				SessionEvent sessionEvent = (SessionEvent)eventObj;
				curMessage = new SessionMessage(sessionEvent.SessionId, sessionEvent.UserId, sessionEvent.SubId, sessionEvent.Description, sessionEvent.ClientIPAddress, startTime, procId);
			}
			
		}

		public override void Add(string propertyName, Enum propertyValue, int seqNum)
		{
			if (curMessage == null)
				return;
			curMessage.Add(propertyName , Utility.ConvertToString(propertyValue) , seqNum);
		}

		public override void Add(string propertyName, string propertyValue, int seqNum)
		{
			if (curMessage == null)
				return;
			curMessage.Add(propertyName , propertyValue , seqNum);
		}

		public override void Add(string propertyName, int propertyValue, int seqNum)
		{
			if (curMessage == null)
				return;
			// int and double use culture-sensitive ToString, so 1.5 may be written as "1,5" under
			// some cultures.
			curMessage.Add(propertyName , propertyValue.ToString() , seqNum);
		}

		public override void Add(string propertyName, double propertyValue, int seqNum)
		{
			if (curMessage == null)
				return;
			curMessage.Add(propertyName , propertyValue.ToString() , seqNum);
		}

		public override void SetEndTime(DateTime endTime)
		{
			if (curMessage == null)
				return;

			curMessage.SetEndTime(endTime);
		}

	}

}
