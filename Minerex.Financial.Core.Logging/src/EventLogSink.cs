/*
 * Writes log messages as Windows event log entries. Each Start call clears a text buffer; the
 * event and header starts then write their first "name=value" lines and pick an entry type. Add
 * and SetEndTime append lines only while the buffer is not empty, and EndMessage writes the buffer
 * as one entry and clears it. The end-time, process and gap starts only clear the buffer, so
 * anything added after them is dropped and no entry is written.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Globalization;
using Minerex.Financial.Core.Logging.Common;

namespace Minerex.Financial.Core.Logging
{
	internal class EventLogSink : LogSink
	{
        #region Constructor
		internal EventLogSink(string sinkName, string source, string logName) : base(sinkName)
		{
			try
			{
				// Registers the source under logName when it does not yet exist; if anything
				// fails, the log is left null and the exception is passed on to the caller.
				if (!(EventLog.SourceExists(source)))
				{
					EventLog.CreateEventSource(source, logName);
				}

				_evtLog = new EventLog();
				_evtLog.Source = source;
				_evtLog.Log = logName;
					   
				curMessage = new StringBuilder();
                
				separator = System.Environment.NewLine;
				propertySeparator = "=";
			}
			catch
			{
				_evtLog = null;
				throw;
			}
		}
		#endregion

		#region Private Member Variables

		private EventLog _evtLog = null;
        
		private StringBuilder curMessage = null;
		private EventLogEntryType entryType;

		private string separator;
		private string propertySeparator;

		#endregion
        
		#region LogEvent Fields
		internal const string startTimeStr = "StartTimeStamp";
		internal const string procIdStr = "ProcessIdentifier";
		#endregion

		#region Override LogSink Methods
		//Override methods:
		public override void StartEventMessage(Guid msgId, Enum eventCode, 		
			string eventCodeStr, Category category,
			DateTime startTime, Guid tranId, string procId)
        {
			// Clearing first keeps text from an unfinished earlier message out of this entry.
			curMessage.Length = 0;
			
			curMessage.Append("Category").Append(propertySeparator).Append(category.ToString()).Append(separator)
				.Append(startTimeStr).Append(propertySeparator)
				.Append(startTime.ToString(DateTimeFormatInfo.InvariantInfo)).Append(separator)
				.Append("Event").Append(propertySeparator).Append(eventCodeStr).Append(separator)				
				.Append("MsgId").Append(propertySeparator).Append(msgId.ToString()).Append(separator)				
				.Append("TranId").Append(propertySeparator).Append(tranId.ToString()).Append(separator)
				.Append(procIdStr).Append(propertySeparator).Append(procId).Append(separator);

			// The entry type is kept until EndMessage writes the buffer.
			entryType = MapCategoryToEntryType(category);
		}

		public override void StartEventMessage(Guid msgId, Enum eventCode, 			
            string eventCodeStr, Category category,	
			DateTime startTime, Guid tranId, string procId, Guid previousId)
		{
			// The previous id line comes after the standard header lines.
			StartEventMessage(msgId, eventCode, eventCodeStr, category, startTime, tranId, procId);

			curMessage.Append("PreviousId").Append(propertySeparator).Append(previousId.ToString()).
				Append(separator);
		}

		public override void StartMessage(ILogEvent eventObj, string procId, DateTime startTime)
		{
			curMessage.Length = 0;

			curMessage.Append(eventObj.ToString()).Append(separator)
				.Append(startTimeStr).Append(propertySeparator)
				.Append(startTime.ToString(DateTimeFormatInfo.InvariantInfo)).Append(separator)				
				.Append(procIdStr).Append(propertySeparator).Append(procId).Append(separator);

			// Session and transaction headers always become success audit entries.
			entryType = MapCategoryToEntryType(Category.Auditing);
		}
		
		/// <summary>
		/// Exception and Reliability give Error, Error gives Warning, Security gives FailureAudit,
		/// Auditing gives SuccessAudit, and every other category gives Information.
		/// </summary>
		private EventLogEntryType MapCategoryToEntryType(Category category)
		{
			EventLogEntryType entryType = EventLogEntryType.Information;
			
			switch(category)
			{
				case Category.Exception:
				case Category.Reliability:
					entryType = EventLogEntryType.Error;
					break;
				case Category.Error:
					// Category mapped to logging application block category. Matching between
					// logging application block and logging interface categories must be done
					// carefully in future if update is done to either of them
					entryType = EventLogEntryType.Warning;
					break;
				case Category.Security:
					entryType = EventLogEntryType.FailureAudit;
					break;
				case Category.Auditing:
					entryType = EventLogEntryType.SuccessAudit;
					break;
				default:
					entryType = EventLogEntryType.Information;
					break;
			}
			return entryType; 
		}

		public override void StartEndTimeMessage(Enum eventCode,
			string eventCodeStr, Guid msgId)
		{
			// An empty buffer makes Add, SetEndTime and EndMessage do nothing, so no entry is
			// written for end-time messages.
			curMessage.Length = 0;
		}

		public override void StartProcessMessage(string msgId, DateTime startTime)
		{
			curMessage.Length = 0;
		}

		public override void StartGapMessage(Guid msgId, int gapCount, DateTime gapTime, string procId)
		{
			curMessage.Length = 0;
		}
		
		public override void Add(string propertyName, Enum propertyValue, int seqNum)
		{
			if (curMessage.Length == 0)
			{
				return;
			}

			curMessage.Append(propertyName).Append(propertySeparator).Append(Utility.ConvertToString(propertyValue)).Append(separator);
		}

		public override void Add(string propertyName, string propertyValue, int seqNum)
		{
			// Empty string values are left out of the entry.
			if (curMessage.Length == 0 || propertyValue == string.Empty)
			{
				return;
			}

			curMessage.Append(propertyName).Append(propertySeparator).Append(propertyValue).Append(separator);
		}

		public override void Add(string propertyName, int propertyValue, int seqNum)
		{
			if (curMessage.Length == 0)
			{
				return;
			}

			// Numbers use the invariant format, so the decimal separator does not depend on the
			// machine's culture.
			curMessage.Append(propertyName).Append(propertySeparator).Append(propertyValue.ToString(NumberFormatInfo.InvariantInfo)).Append(separator);
		}

		public override void Add(string propertyName, double propertyValue, int seqNum)
		{		
			if (curMessage.Length == 0)
			{
				return;
			}

            curMessage.Append(propertyName).Append(propertySeparator).Append(propertyValue.ToString(NumberFormatInfo.InvariantInfo)).Append(separator);
		}

		public override void SetEndTime(DateTime endTime)
		{
			if (curMessage.Length == 0)
			{
				return;
			}

			curMessage.Append("EndTimestamp").Append(propertySeparator).
				Append(endTime.ToString(DateTimeFormatInfo.InvariantInfo)).Append(separator);
		}
        
		public override void EndMessage()
		{
			if (curMessage.Length == 0)
			{
				return;
			}
			if(_evtLog != null)
			{
				// With no event log, the text is dropped, but the buffer is still cleared.
				_evtLog.WriteEntry(curMessage.ToString(), entryType);
			}
			curMessage.Length = 0;
		}

		public override void Flush()
		{
			// Does Nothing, since system internally does it.
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes the event log once and sets it to null, so EndMessage afterwards writes
		/// nothing.
		/// </summary>
		public override void Dispose()
		{
			if(_evtLog != null)
			{
				_evtLog.Dispose();
			}
            _evtLog = null;
		}

		#endregion
	}
}
