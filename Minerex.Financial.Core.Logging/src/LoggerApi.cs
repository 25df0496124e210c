using System;
using System.Xml.Serialization;
using System.Threading;
using System.Collections;
using System.Runtime.InteropServices;
using Minerex.Financial.Core.Logging.Common;
#region using Configuration
using System.Configuration;
#endregion
namespace Minerex.Financial.Core.Logging
{
	#region class LoggerApi
	/// <summary>
	/// This class exposes the methods to log messages from an application.
	/// </summary>
	internal class LoggerApi : ILoggerApi
	{	
		#region fields

		/// <summary>
		/// Store reference to log queue.
		/// </summary>
		private readonly ILogQueue _queue;

		/// <summary>
		/// Configuration settings.
		/// </summary>
		private readonly LogConfigSettings configSettings;

		/// <summary>
		/// Flag to indicate if the end logging function has been called.
		/// </summary>
		private bool	endLoggingCalled = false;

		#endregion

		#region constructors
		/// <summary>
		/// The queue and settings are kept as given; every non-synchronous path in this class
		/// writes through this queue.
		/// </summary>
		internal LoggerApi(ILogQueue queue, LogConfigSettings configSettings)
		{
			_queue = queue;
			this.configSettings = configSettings;
		}

		#endregion

		#region Log methods

		/// <summary>
		/// Core entry point that all other Log overloads funnel into. Returns the created event so
		/// callers can chain further logging or close a time span on it.
		/// </summary>
		public ILogContext Log(ILogContext context, Enum eventCode, Category category)
		{
			if ( eventCode == null )
				eventCode = CoreEvent.DebugTrace;    // in case of null, set as a generic Debug Trace

			#region Append ThreadId
			// Adds the thread id as an extra property, so the event is built from a context that
			// already carries it.
			if (configSettings.AlwaysLogThreadID)
			{
				context = ContextBuilder.Add(context, CoreProperty.AdditionalData, AppDomain.GetCurrentThreadId());
			}
			#endregion

			EventItem eventItem = new EventItem(context as ContextItem, eventCode, category);

			// Exactly one of three paths runs: persist now, filter then queue, or queue without
			// filtering.
			if ( configSettings.SynchronousLogging )
			{
				// if logging synchronously, persist it now
				SinkDistributor sink = LogApi.Singleton().LogSinkDistributor as SinkDistributor;
				// If the distributor is not a SinkDistributor, the event is silently dropped and
				// nothing is queued.
				if ( sink != null )
				{
					// Locking on the sink serialises direct writes from several threads.
					// StartLogging and EndLogging take the same object as their monitor.
					lock (sink)
					{
						eventItem.Persist(sink);
					}
				}
			}
			else if ( configSettings.PreQueueFilter )
			{
				// filter it now
				ICollection filteredSinks = eventItem.GetFilteredSinks();
				// With pre-queue filtering, an event that no sink accepts is never queued, but it
				// is still returned to the caller.
				if ( filteredSinks.Count > 0 )
				{
					// queue it
					QueueEvent(eventItem);
				}
			}
			else
			{
				// queue it
				QueueEvent(eventItem);
			}
			return eventItem;
		}

		public ILogContext Log(ILogContext context, Enum eventCode, Category category, Exception exception)
		{
			// The exception must not be null, because ToString is called on it before any check.
			context = ContextBuilder.Add(context, CoreProperty.ExceptionInfo, exception.ToString());
			return Log(context, eventCode, category);
		}

		public ILogContext Log(Enum eventCode, Category category, Exception exception)
		{
			return Log(null, eventCode, category, exception);
		}

		public ILogContext Log(Category category, Exception exception)
		{
			return Log(CoreEvent.ExceptionTrace, category, exception);
		}

		public ILogContext Log(ILogContext context, Enum eventCode, Category category, Enum property, string propertyValue)
		{
			context = ContextBuilder.Add(context, property, propertyValue);
			return Log(context, eventCode, category);
		}

		public ILogContext Log(ILogContext context, Enum eventCode, Category category, string property, string propertyValue)
		{
			context = ContextBuilder.Add(context, property, propertyValue);
			return Log(context, eventCode, category);
		}

		public ILogContext Log(ILogContext context, Enum eventCode, Category category, Enum property, int propertyValue)
		{
			context = ContextBuilder.Add(context, property, propertyValue);
			return Log(context, eventCode, category);
		}

		public ILogContext Log(ILogContext context, Enum eventCode, Category category, string property, int propertyValue)
		{
			context = ContextBuilder.Add(context, property, propertyValue);
			return Log(context, eventCode, category);
		}

		public ILogContext Log(ILogContext context, Enum eventCode, Category category, Enum property, double propertyValue)
		{
			context = ContextBuilder.Add(context, property, propertyValue);
			return Log(context, eventCode, category);
		}

		public ILogContext Log(ILogContext context, Enum eventCode, Category category, string property, double propertyValue)
		{
			context = ContextBuilder.Add(context, property, propertyValue);
			return Log(context, eventCode, category);
		}

		public ILogContext Log(ILogContext context, Enum eventCode, Category category, Enum property, Enum propertyValue)
		{
			context = ContextBuilder.Add(context, property, propertyValue);
			return Log(context, eventCode, category);
		}

		public ILogContext Log(ILogContext context, Enum eventCode, Category category, string property, Enum propertyValue)
		{
			context = ContextBuilder.Add(context, property, propertyValue);
			return Log(context, eventCode, category);
		}

		// These two methods will log the messages
		public ILogContext Log(ILogContext context, Category category, string message)
		{
			// Plain messages are always logged with the DebugData event code, and the text is
			// stored as the MsgDetail property.
			context = ContextBuilder.Add(context, CoreProperty.MsgDetail, message);
			return Log(context, CoreEvent.DebugData, category);
		}

		public void Log(Category category, string message)
		{
			Log(null, category, message);
		}

		#endregion

		#region Other

		public void LogEvent(ILogEvent eventObj)
		{
			// Events that are not ContextItem instances are ignored without error.
			ContextItem item = eventObj as ContextItem;
			if (item == null)
				return;

			// Unlike Log, this path never applies the pre-queue filter.
			if (configSettings.SynchronousLogging)
			{
				// if logging synchronously, persist it now
				SinkDistributor sink = LogApi.Singleton().LogSinkDistributor as SinkDistributor;
				if ( sink != null )
				{
					lock ( sink )
					{
						item.Persist(sink);
					}
				}
			}
			else
			{
				this.QueueEvent(item);
			}
		}

		
		public void EndTimeSpan(ILogContext context)
		{
			// Only contexts returned by Log (EventItem) can be completed; anything else is
			// ignored.
			EventItem item = context as EventItem;
			if (item == null)
				return;

			item.Complete();
		}

		/// <summary>
		/// Start the instance of logging. Returns a string guid that marks the beginning of the log.
		/// </summary>
		public string StartLogging(IDictionary properties, string appName, string appVersion)
		{
			//
			// use the LogSinkDistributor object as a monitor
            // to sync on the starting/ending of logging
			//
			ILogSink syncRoot = LogApi.Singleton().LogSinkDistributor;
            
			// The distributor doubles as the lock object, so logging cannot start without it.
			if (null == syncRoot)
				throw new System.ApplicationException("sink is null in call to StartLogging");

			string processMsgId;
            //
			//  Serialize calls to StartLogging and EndLogging
			//  so that only one thread can change the ProcessEventItem.Singleton
			//  singleton object
			//
			Monitor.Enter(syncRoot);
			try
			{
				ILogContext context = null;

				// Caller properties are added first and the configured process properties after
				// them, so both end up on the same chain.
				if (null != properties)
					context = ContextBuilder.Add(context, properties);
				context = ContextBuilder.Add(context, configSettings.ProcessProperties);

				// The application name and version are written to shared settings inside the lock,
				// so the last caller's values win.
				configSettings.ApplicationName = appName;
				configSettings.ApplicationVersion = appVersion;
				ProcessEventItem processSingleton = ProcessEventItem.Singleton;
				processSingleton.AddProperties(context as ContextItem);
				if (configSettings.SynchronousLogging)
				{
					// if logging synchronously, persist it now
					SinkDistributor sink = syncRoot as SinkDistributor;
					if ( sink != null )
					{
						processSingleton.Persist(sink);
					}
				}
				else
				{
					// queue it
					this.QueueEvent(processSingleton);
				}
				// The id is read inside the lock so that it matches the process event persisted or
				// queued above.
				processMsgId = processSingleton.GetProcessMessageId();
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
			return processMsgId;
		}
        
		/// <summary>
		/// Signal the end of the instance of logging. To be called at end of process.
		/// </summary>
		public void EndLogging()
		{
			// Unlocked fast-path check; the flag is checked again under the lock so that only one
			// thread runs the shutdown below.
			if (endLoggingCalled)
				return;
			
			//
			// use the LogSinkDistributor object as a monitor
			// to sync on the starting/ending of logging
			//
			ILogSink syncRoot = LogApi.Singleton().LogSinkDistributor;

			// synchronize calls to EndLogging and StartLogging because both calls access
			// ProcessEventItem.Singleton object.
			// EndLogging clears the singleton's internal flags so only one thread should call.
			Monitor.Enter(syncRoot);
			try
			{
				// now check and break while inside the lock statement
				if (endLoggingCalled)
					return;
				
				endLoggingCalled = true;
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}

			// Shutdown runs outside the lock. The process event is completed before the sinks are
			// disposed so that its end can still be written.
			ProcessEventItem.Singleton.Complete();
			// flush and close sinks
			LogApi.Singleton().LogSinkDistributor.Dispose();
			// flush and close individual error log sink
			if (LogApi.Singleton().ConfigSettings.ErrorLogFile != null)
				LogApi.Singleton().ConfigSettings.ErrorLogFile.Dispose();
			// flush and dispose of config watcher
			if (LogApi.Singleton().FilterUpdateListener != null)
				LogApi.Singleton().FilterUpdateListener.Dispose();
			// call common utility to force writing of message files, and release handles
			Utility.Dispose();

		}

		#endregion

		#region private

		/// <summary>
		/// Get the verbose level.
		/// </summary>
		/// <returns>VerboseLevel in the configured rule.</returns>
		public VerboseLevel GetVerboseLevel()
		{
			return configSettings.LogVerboseLevel;

		}

		/// <summary>
		/// Check if logging should be done.
		/// </summary>
		public bool PersistenceCheck(ILogContext context, Enum eventCode, Category category)
		{
			// Builds a throwaway event only to run the filters; nothing is persisted or queued
			// here.
			EventItem  eventItem = new EventItem(context as ContextItem, eventCode, category);
			ICollection filteredSinks = eventItem.GetFilteredSinks();
			if (filteredSinks.Count > 0)
				return true;

			return false;
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// From the context object, get the message identifier.
		/// </summary>
		/// <returns>Guid message identifier</returns>
		public Guid GetMsgId(ILogContext context)
		{
			// Returns Guid.Empty for null or non-EventItem contexts.
			EventItem eventItem = context as EventItem;
			if (eventItem == null)
				return Guid.Empty;

			return eventItem.Id;
		}

		/// <summary>
		/// From the context object, get the display friendly message identifier.
		/// </summary>
		/// <returns>Guid message identifier</returns>
		public string GetMsgIdForDisplay(ILogContext context)
		{
			// Returns an empty string for null or non-EventItem contexts.
			EventItem eventItem = context as EventItem;
			if (eventItem == null)
				return string.Empty;

			return eventItem.DisplayId;
		}

		/// <summary>
		/// Encode the log link information.
		/// </summary>
		public string EncodeLogLinkInfo(ILogContext context)
		{
			// A plain context is wrapped in a temporary event with None codes so it can still be
			// encoded.
			EventItem eventItem = context as EventItem;
			if (eventItem == null)
				eventItem = new EventItem(context as ContextItem, CoreEvent.None, Category.None);

			return EventItem.EncodeLogLinkInfo(eventItem);
		}

		/// <summary>
		/// Decode the log link information.
		/// </summary>
		public ILogContext DecodeLogLinkInfo(string linkInfo)
		{
			return EventItem.DecodeLogLinkInfo(linkInfo);
		}

		#endregion

		#region methods related to LogQueue

		/// <summary>
		/// Queue a context.
		/// </summary>
		/// <param name="context">Context to queue.</param>
		public void QueueEvent(ContextItem context)
		{
			// Pass-through to the queue supplied at construction.
			_queue.QueueEvent(context);
		}

		/// <summary>
		/// Queue a context that has been completed.
		/// </summary>
		/// <param name="context">Context to queue.</param>
		public void QueueCompletedEvent(ContextItem context)
		{
			// Pass-through to the queue supplied at construction.
			_queue.QueueCompletedEvent(context);
		}

		#endregion
	}
	#endregion
}
