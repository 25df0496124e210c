using System;
using System.Collections;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// This class exposes the methods to log messages from an application.
	/// </summary>
	internal interface ILoggerApi
	{
		#region Log Methods

		/// <summary>
		/// Logs an event with the given code and category. A null event code is logged as
		/// DebugTrace.
		/// </summary>
		ILogContext Log(ILogContext context, Enum eventCode, Category category);

		/// <summary>
		/// The exception text is stored as the ExceptionInfo property; the exception must not be
		/// null.
		/// </summary>
		ILogContext Log(ILogContext context, Enum eventCode, Category category, Exception exception);
		
		ILogContext Log(ILogContext context, Enum eventCode, Category category, Enum property, string propertyValue);

		ILogContext Log(ILogContext context, Enum eventCode, Category category, string property, string propertyValue);

		ILogContext Log(ILogContext context, Enum eventCode, Category category, Enum property, int propertyValue);

		ILogContext Log(ILogContext context, Enum eventCode, Category category, string property, int propertyValue);

		ILogContext Log(ILogContext context, Enum eventCode, Category category, Enum property, double propertyValue);

		ILogContext Log(ILogContext context, Enum eventCode, Category category, string property, double propertyValue);

		ILogContext Log(ILogContext context, Enum eventCode, Category category, Enum property, Enum propertyValue);

		ILogContext Log(ILogContext context, Enum eventCode, Category category, string property, Enum propertyValue);

		ILogContext Log(Enum eventCode, Category category, Exception exception);

		/// <summary>
		/// Uses the ExceptionTrace event code with no prior context.
		/// </summary>
		ILogContext Log(Category category, Exception exception);

		/// <summary>
		/// Logs free text under the DebugData event code.
		/// </summary>
		ILogContext Log(ILogContext context, Category category, string message);

		/// <summary>
		/// Same as the context overload but starts a fresh context and discards the result.
		/// </summary>
		void Log(Category category, string message);

		/// <summary>
		/// Writes an already-built event object; it is not filtered before queuing.
		/// </summary>
		void LogEvent(ILogEvent eventObj);

		/// <summary>
		/// Marks the end of a timed event returned by Log.
		/// </summary>
		void EndTimeSpan(ILogContext context);
		#endregion

		#region methods to control logging

		/// <summary>
		/// Starts the process-level event and returns its message id. Callers are expected to pair
		/// this with EndLogging.
		/// </summary>
		string StartLogging(IDictionary properties, string appName, string appVersion);

		/// <summary>
		/// Only the first call has any effect; later calls return at once.
		/// </summary>
		void EndLogging();

		#endregion

		#region other methods

		/// <summary>
		/// Get the verbose level.
		/// </summary>
		/// <returns>VerboseLevel in the configured rule.</returns>
		VerboseLevel GetVerboseLevel();

		/// <summary>
		/// Check if logging should be done.
		/// </summary>
		bool PersistenceCheck(ILogContext context, Enum eventCode, Category category);

		/// <summary>
		/// From the context object, get the message identifier.
		/// </summary>
		/// <returns>Guid message identifier</returns>
		Guid GetMsgId(ILogContext context);

		/// <summary>
		/// From the context object, get the display friendly message identifier.
		/// </summary>
		/// <returns>Guid message identifier</returns>
		string GetMsgIdForDisplay(ILogContext context);
		
		/// <summary>
		/// Encode the log link information.
		/// </summary>
		string EncodeLogLinkInfo(ILogContext context);

		/// <summary>
		/// Decode the log link information.
		/// </summary>
		ILogContext DecodeLogLinkInfo(string linkInfo);

		#endregion

		#region methods related to LogQueue

		/// <summary>
		/// Queue a context.
		/// </summary>
		/// <param name="context">Context to queue.</param>
		void QueueEvent(ContextItem context);

		/// <summary>
		/// Queue a context that has been completed.
		/// </summary>
		/// <param name="context">Context to queue.</param>
		void QueueCompletedEvent(ContextItem context);

		#endregion
	}
}
