using System;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// This class defines the log sink interface that all the log sinks should
	/// follow. This is the main interface that all kinds of log sinks like XML, DB , etc. 
	/// should follow.
	/// </summary>
	internal interface ILogSink : IDisposable
	{
		#region Properties

		/// <summary>
		/// Name used to identify this sink.
		/// </summary>
		string SinkName { get; }

		#endregion

		#region public methods

		/// <summary>
		/// Start a new event.
		/// </summary>
		/// <param name="msgId">Unique id for the log message</param>
		/// <param name="eventCode">Event code</param>
		/// <param name="eventCodeStr">Event Code name to show when displaying the log message</param>
		/// <param name="category">Indication of whether Business, Debug or Exception message</param>
		/// <param name="startTime">Start time of the event</param>
		/// <param name="tranId">The unique transaction id, of the transaction which started this event.</param>
		/// <param name="procId">Unique id for the log process</param>
		void StartEventMessage(Guid msgId, Enum eventCode, string eventCodeStr, Category category, System.DateTime startTime, Guid tranId, string procId);

		/// <summary>
		/// Start a new event with a link to a prevoius event
		/// </summary>
		/// <param name="msgId">Unique id for the log message</param>
		/// <param name="eventCode">Event code</param>
		/// <param name="eventCodeStr">Event Code name to show when displaying the log message</param>
		/// <param name="category">Indication of whether Business, Debug or Exception message</param>
		/// <param name="startTime">Start time of the event</param>
		/// <param name="tranId">The unique transaction id, of the transaction which started this event.</param>
		/// <param name="procId">Unique id for the log process</param>
		/// <param name="previousId">The id of the previous event of which this is linked to.</param>
		void StartEventMessage(Guid msgId, Enum eventCode, string eventCodeStr, Category category, System.DateTime startTime, Guid tranId, string procId, Guid previousId);

		/// <summary>
		/// Start an end time message for an event.
		/// </summary>
		/// <param name="eventCode">Event code</param>
		/// <param name="eventCodeStr">Event Code name to show when displaying the log message</param>
		/// <param name="msgId">Unique id for the log message</param>
		void StartEndTimeMessage(Enum eventCode, string eventCodeStr, Guid msgId);

		/// <summary>
		/// Starts the processing event. This event is not part of any transaction,
		/// (it's transaction id is all zeros) so it does not carry any transactional information and is
		/// only used to denote the start of a process flow, and it does not have any sequence number.
		/// </summary>
		/// <param name="msgId">Unique id for the log message</param>
		/// <param name="startTime">Start time of this process.</param>
		void StartProcessMessage(string msgId, DateTime startTime);

		/// <summary>
		/// Starts a new message.
		/// </summary>
		/// <param name="eventObj">Event object</param>
		/// <param name="procId">Unique id for the log process</param>
		/// <param name="startTime">Start time of the event</param>		
		void StartMessage(ILogEvent eventObj, string procId, DateTime startTime);

		/// <summary>
		/// Starts the gap event.
		/// </summary>
		/// <param name="msgId">Id of the new event.</param>
		/// <param name="gapCount">Number of events missed.</param>
		/// <param name="gapTime">Time of the event.</param>
		/// <param name="procId">Unique id for the log process</param>
		void StartGapMessage(Guid msgId, int gapCount, System.DateTime gapTime, string procId);

		/// <summary>
		/// Set the end time of the event. In case of messages, if the SetEndTime has been called
		/// then treat this as a timed message and write the END-MESSAGE at once. If this method has
		/// been called before the START sequence of the message is created then write both the START
		/// and END together else write the END's properties instead of a delimiter.	
		/// </summary>
		/// <param name="endTime">End time</param>
		void SetEndTime(System.DateTime endTime);

		/// <summary>
		/// Add the properties to the event.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="propertyValue">Property value.</param>
		/// <param name="seqNum">Sequence number.</param>
		void Add(string propertyName, Enum propertyValue, int seqNum);

		/// <summary>
		/// Add the properties to the event.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="propertyValue">Property value.</param>
		/// <param name="seqNum">Sequence number.</param>
		void Add(string propertyName, string propertyValue, int seqNum);

		/// <summary>
		/// Add the properties to the event.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="propertyValue">Property value.</param>
		/// <param name="seqNum">Sequence number.</param>
		void Add(string propertyName, int propertyValue, int seqNum);

		/// <summary>
		/// Add the properties to the event.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="propertyValue">Property value.</param>
		/// <param name="seqNum">Sequence number.</param>
		void Add(string propertyName, double propertyValue, int seqNum);

		/// <summary>
		/// Mark the end of the event.
		/// </summary>
		void EndMessage();

		/// <summary>
		/// Marks the end of the sink. Also, tells the sink to do any cleanup and store a file, close
		/// the handle etc., This is required because sinks could potentially buffer the objects
		/// before persisting.
		/// </summary>
		void Flush();

		#endregion
	}
}
