/*
 * Builds one message at a time in a single reused StringBuilder and writes it to a rolling text
 * file. A Start* method clears the buffer and writes the header. Add and SetEndTime append
 * property lines only while the buffer is non-empty. EndMessage appends the line separator, writes
 * the text to the file and clears the buffer. All messages share that one buffer, so each
 * message's calls must run Start, Add and EndMessage without another message's calls in between.
 * Flush and Dispose pass through to the file; after Dispose, messages are still built but not
 * written.
 */
using System;
using System.Text;
using System.Globalization;
using Minerex.Financial.Core.Logging.Common;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// Writes each message to a rolling text file as a colon-separated header line followed by one
	/// prefixed property per line.
	/// </summary>
	internal class FlatFileSink : LogSink
	{		
		internal FlatFileSink(string sinkName, string logFilePath, int maxFileSize, 
			int rollsToPreserve, TimeSpan rolloverTime, string timeFormat, string propertyPrefix,
			string separator, string lineSeparator) : base(sinkName)
		{
			// If the RollingFile cannot be created, the exception is rethrown, so construction
			// fails and no sink is returned.
			try 
			{
				logFile = new RollingFile(logFilePath, maxFileSize, rollsToPreserve, rolloverTime);
				// The header separator is fixed as ":"; the configured separator applies only
				// between property names and values.
				this.separator = ":";
				propSeparator = separator;
				this.lineSeparator = lineSeparator;
				this.timeFormat = timeFormat;
				propPrefix = propertyPrefix;

				// The builder is reused for every message: setting Length to 0 resets it instead
				// of allocating a new one.
				curMessage = new StringBuilder(1024);
			} 
			catch 
			{
				logFile = null;
				throw;
			}
		}

		private RollingFile logFile = null;
		/// <summary>
		/// An empty buffer means no message is open; Add, SetEndTime and EndMessage check for this
		/// and do nothing.
		/// </summary>
		private StringBuilder curMessage = null;

		internal const string EndMsgCategory = "EndMsg";
		internal const string GapMsgCategory = "GapMsg";
		internal const string ProcessMsgCategory = "ProcessMsg";
		internal const string ProcIdStr = "ProcessIdentifier=";

		//Formatting Fields
		private string separator;
		private string propSeparator;
		private string lineSeparator;

		private string propPrefix;
		private string timeFormat;

		//Override methods:
		#region Override LogSink Methods
		public override void StartEventMessage(Guid msgId, Enum eventCode, string eventCodeStr,
			Category category, DateTime startTime, Guid tranId, string procId)
		{
			SetStartMessage(msgId, eventCode, eventCodeStr, category, startTime, tranId, procId);
			// With no previous id, the header line simply ends here.
			curMessage.Append(Environment.NewLine);
		}

		public override void StartEventMessage(Guid msgId, Enum eventCode, 
			string eventCodeStr, Category category,
			DateTime startTime, Guid tranId, string procId, Guid previousId)
		{
			SetStartMessage(msgId, eventCode, eventCodeStr, category, startTime, tranId, procId);

			// SetStartMessage ends without a newline, so PreviousId goes on the same header line,
			// after the last ':' separator.
			curMessage.Append("PreviousId=").Append(previousId.ToString()).
				Append(Environment.NewLine);
		}

		public override void StartEndTimeMessage(Enum eventCode,
			string eventCodeStr, Guid msgId)
		{
			curMessage.Length = 0;

			curMessage.Append(EndMsgCategory).Append(separator)
								.Append(eventCodeStr).Append(separator)
								.Append("MsgId=").Append(msgId.ToString()).Append(separator)
								.Append(Environment.NewLine);
		}

		/// <summary>
		/// Header layout: each field is followed by ':'. Example:
		/// "&lt;category&gt;:&lt;time&gt;:&lt;code&gt;:MsgId=&lt;guid&gt;:TranId=&lt;guid&gt;:ProcessIdentifier=p1:".
		/// The caller adds the newline or the PreviousId text.
		/// </summary>
		private void SetStartMessage(Guid msgId, Enum eventCode,			
			string eventCodeStr, Category category,
			DateTime startTime, Guid tranId, string procId)
		{
			curMessage.Length = 0;

			//Fields recorded for every event                
            curMessage.Append(category.ToString()).Append(separator)			              
                .Append(startTime.ToString(timeFormat, DateTimeFormatInfo.InvariantInfo)).Append(separator)				
				.Append(eventCodeStr).Append(separator)				
				.Append("MsgId=").Append(msgId.ToString()).Append(separator)				
				.Append("TranId=").Append(tranId.ToString()).Append(separator)
				.Append(ProcIdStr).Append(procId).Append(separator);
		}

		/// <summary>
		/// The process record: its id and start time, then the process properties.
		/// </summary>
		public override void StartProcessMessage(string msgId, DateTime startTime)
		{
			curMessage.Length = 0;

			curMessage.Append(ProcessMsgCategory).Append(separator)
				.Append(startTime.ToString(timeFormat, DateTimeFormatInfo.InvariantInfo)).Append(separator)
				.Append(ProcIdStr).Append(msgId).Append(separator)
				.Append(Environment.NewLine);
		}

		/// <summary>
		/// The gap header has no trailing newline, so the line separator that EndMessage adds
		/// follows it directly.
		/// </summary>
		public override void StartGapMessage(Guid msgId, int gapCount, DateTime gapTime, string procId)
		{
			curMessage.Length = 0;

			// The gap line reports how many messages were dropped, using the configured time
			// format, and the process it belongs to.
			curMessage.Append("GapMsg").Append(separator).Append(gapTime.ToString(timeFormat, DateTimeFormatInfo.InvariantInfo)).Append(separator)
				.Append("# of Messages dropped=").Append(gapCount.ToString(NumberFormatInfo.InvariantInfo)).Append(separator)
				.Append(ProcIdStr).Append(procId).Append(separator);
		}	
	
		/// <summary>
		/// The event object's ToString supplies the leading text, such as a session or transaction
		/// summary, followed by the start time and process id.
		/// </summary>
		public override void StartMessage(ILogEvent eventObj, string procId, DateTime startTime)
		{
			curMessage.Length = 0;

			curMessage.Append(eventObj.ToString()).Append(separator)
                .Append(startTime.ToString(timeFormat, DateTimeFormatInfo.InvariantInfo)).Append(separator)
				.Append(ProcIdStr).Append(procId).Append(separator)
				.Append(Environment.NewLine);
		}		
		
		public override void Add(string propertyName, Enum propertyValue, int seqNum)
		{
			// Properties added when no message is open are dropped, for example after EndMessage
			// or before any Start call.
			if (curMessage.Length == 0)
			{
				return;
			}

            curMessage.Append(propPrefix).Append(propertyName).Append(propSeparator).Append(Utility.ConvertToString(propertyValue)).Append(Environment.NewLine);
		}

		public override void Add(string propertyName, string propertyValue, int seqNum)
		{
			// Empty string values are skipped so no property line is written for them.
			if (curMessage.Length == 0 || propertyValue == string.Empty)
			{
				return;
			}

			curMessage.Append(propPrefix).Append(propertyName).Append(propSeparator).Append(propertyValue).Append(Environment.NewLine);
		}

		public override void Add(string propertyName, int propertyValue, int seqNum)
		{
			if (curMessage.Length == 0)
			{
				return;
			}

            // The invariant format keeps the output the same on every machine culture, for example
            // 1234 rather than a culture-grouped form.
            curMessage.Append(propPrefix).Append(propertyName).Append(propSeparator).Append(propertyValue.ToString(NumberFormatInfo.InvariantInfo)).Append(Environment.NewLine);
		}

		public override void Add(string propertyName, double propertyValue, int seqNum)
		{		
			if (curMessage.Length == 0)
			{
				return;
			}

            // With the invariant culture, 1.5 is written as "1.5", never "1,5".
            curMessage.Append(propPrefix).Append(propertyName).Append(propSeparator).Append(propertyValue.ToString(NumberFormatInfo.InvariantInfo)).Append(Environment.NewLine);
		}

		public override void SetEndTime(DateTime endTime)
		{
			if (curMessage.Length == 0)
			{
				return;
			}

            // The end time is written as another prefixed property line, in the configured time
            // format.
            curMessage.Append(propPrefix).Append("EndTime=").Append(endTime.ToString(timeFormat, DateTimeFormatInfo.InvariantInfo)).Append(Environment.NewLine);
		}        

		public override void EndMessage()
		{
			if (curMessage.Length == 0)
			{
				return;
			}

			// send off to destination	
			curMessage.Append(lineSeparator);
			// After Dispose there is no file, so the message is dropped; the buffer is still
			// cleared below.
			if(logFile != null)
			{
				logFile.WriteLine(curMessage.ToString());
			}
			// Clearing the buffer closes the message, so later Add calls are ignored until the
			// next Start call.
			curMessage.Length = 0;
		}

		public override void Flush()
		{
			if(logFile != null)
			{
				logFile.Flush();
			}
		}

		#endregion

		#region IDisposable Members

		public override void Dispose()
		{
			if(logFile != null)
			{
				logFile.Dispose();
			}
            // With logFile null, a repeated Dispose or a later Flush or EndMessage does nothing
            // instead of touching a disposed file.
            logFile = null;
		}

		#endregion
	}
}
