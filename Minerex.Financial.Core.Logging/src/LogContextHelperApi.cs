/*
 * Keeps one ILogContext per thread in a named thread data slot and wraps the static Logger calls,
 * so callers do not have to pass a context around. Each Add or Log reads the thread's current
 * context, gets back a new context from ContextBuilder or Logger, and stores that result in the
 * slot again. The earlier context object is replaced rather than changed, so any reference already
 * handed elsewhere keeps its state. Every member checks Logger.IsInit first. While logging is not
 * initialised, the Log methods return a placeholder disabled event, queries return empty values
 * and Add does nothing. Failures in slot access are written to the configured error log file and
 * are rethrown only when AllowExceptions is set.
 */
using System;
using System.Collections;
using System.Threading;
using Minerex.Financial.Core.Logging.Common;

namespace Minerex.Financial.Core.Logging
{

	#region LogContextHelperApi Class
	/// <summary> 
	/// Provides users of the LogContextHelper methods to manage a log context per thread.
	/// In this way a context can be passed around without it's state changing. 
	/// Further changes can be made to the current thread context by utilizing the Add methods
	/// provided which will create a new context and assign that context to the current thread.
	/// </summary>
	public class LogContextHelperApi : ILogContextHelper
	{

		#region Fields

		/// <summary>
		/// All instances look up the same slot by this name, but the data stored in the slot is
		/// separate for each thread.
		/// </summary>
		private const string _loggingNamedDataSlotName = "TDLS_LoggingNamedDataSlotName";

		private LogConfigSettings _config = null;
		private EventItem _dummyItem = null;

		#endregion

		#region Constructor

		/// <summary> Creates the HelperApi </summary>
		public LogContextHelperApi()
		{
			// Placeholder that is returned while logging is not initialised, so callers still
			// receive a non-null context.
			_dummyItem = new EventItem(null, CoreEvent.Disabled, Category.Error);
			_config = LogApi.Singleton().ConfigSettings;

			StartLogging(null, string.Empty, string.Empty);
		}

		#endregion

		#region ILogContextHelper Members

		/// <summary> 
		/// Manipulates the ILogContext for the thread. Can be used instead of
		/// the methods provided to retrieve and save the context to the thread.
		/// </summary>
		public ILogContext LogContext
		{
			get
			{
				if (!Logger.IsInit)
					return _dummyItem;

				try
				{
					// Gives null when nothing has been stored on this thread yet. Add and Log then
					// pass that null on as the starting context.
					return Thread.GetData(Thread.GetNamedDataSlot(_loggingNamedDataSlotName)) as ILogContext;
				}
				catch (Exception e)
				{
					Common.Utility.WriteError(e, _config.ErrorLogFile);

                    if(_config.AllowExceptions)
                        throw;
				}

				// Reached only after an error that was not rethrown. An error event built with no
				// context is returned, so the caller still has a context to chain from.
				return Logger.Log(null, Category.Error, "Internal TDLS error, unable to get named data slot");
			}

			set
			{
				if (!Logger.IsInit)
					return;

				try
				{
					Thread.SetData(Thread.GetNamedDataSlot(_loggingNamedDataSlotName), value);
				}
				catch (Exception e)
				{
					Common.Utility.WriteError(e, _config.ErrorLogFile);

                    if(_config.AllowExceptions)
                        throw;
				}
			}
		}

		/// <summary> Starts logging with the given process properties, application name and version.
		/// </summary>
		public void StartLogging(IDictionary properties, string appName, string appVersion)
		{
			Logger.StartLogging(properties, appName, appVersion);
		}

        /// <summary> 
        /// Ends logging and frees the named data slot that holds the thread's context.
        /// </summary>
        public void EndLogging()
        {
			if (!Logger.IsInit)
				return;

			try
			{
				Logger.EndLogging();
				// The slot is freed after the logger ends. A later GetNamedDataSlot call with the
				// same name gets a fresh, empty slot.
				Thread.FreeNamedDataSlot(_loggingNamedDataSlotName);
			}
			catch (Exception e)
			{
				Common.Utility.WriteError(e, _config.ErrorLogFile);

                if(_config.AllowExceptions)
                    throw;
			}
		}

		public void Add(Enum property, string propertyValue)
		{
			if (!Logger.IsInit)
				return;

			// The builder returns a new context that links to the old one. Writing it back makes
			// later calls on this thread chain after this property.
			LogContext = ContextBuilder.Add(LogContext, property, propertyValue);
		}

		public void Add(Enum property, double propertyValue)
		{
			if (!Logger.IsInit)
				return;

			LogContext = ContextBuilder.Add(LogContext, property, propertyValue);
		}

		public void Add(Enum property, int propertyValue)
		{
			if (!Logger.IsInit)
				return;

			LogContext = ContextBuilder.Add(LogContext, property, propertyValue);
		}

		public void Add(Enum property, Enum propertyValue)
		{
			if (!Logger.IsInit)
				return;

			LogContext = ContextBuilder.Add(LogContext, property, propertyValue);
		}

		public void Add(string property, string propertyValue)
		{
			if (!Logger.IsInit)
				return;

			LogContext = ContextBuilder.Add(LogContext, property, propertyValue);
		}

		public void Add(string property, double propertyValue)
		{
			if (!Logger.IsInit)
				return;

			LogContext = ContextBuilder.Add(LogContext, property, propertyValue);
		}

		public void Add(string property, int propertyValue)
		{
			if (!Logger.IsInit)
				return;

			LogContext = ContextBuilder.Add(LogContext, property, propertyValue);
		}

		public void Add(string property, Enum propertyValue)
		{
			if (!Logger.IsInit)
				return;

			LogContext = ContextBuilder.Add(LogContext, property, propertyValue);
		}

		public ILogContext Log(Enum eventCode, Category category)
		{
			if (!Logger.IsInit)
				return _dummyItem;

			ILogContext context = LogContext;
			// The new event context is written back to the thread, so properties and events logged
			// next on this thread follow after it.
			context = Logger.Log(context, eventCode, category);
			LogContext = context;
			return context;
		}

		public ILogContext Log(Enum eventCode, Category category, Exception exception)
		{
			if (!Logger.IsInit)
				return _dummyItem;

			ILogContext context = LogContext;
			context = Logger.Log(context, eventCode, category, exception);
			LogContext = context;
			return context;
		}

		public ILogContext Log(Enum eventCode, Category category, string info)
		{
			if (!Logger.IsInit)
				return _dummyItem;

			ILogContext context = LogContext;
			// The free-text info is attached to the event as the LegacyEvent property.
			context = Logger.Log(context, eventCode, category, CoreProperty.LegacyEvent, info);
			LogContext = context;
			return context;
		}

		public VerboseLevel GetVerboseLevel()
		{
			return Logger.GetVerboseLevel();
		}

		public bool PersistenceCheck(Enum eventCode, Category category)
		{
			if (!Logger.IsInit)
				return false;

            return Logger.PersistenceCheck(LogContext, eventCode, category);
		}

		public string EncodeLogLinkInfo()
		{
			if (!Logger.IsInit)
				return string.Empty;

			return Logger.EncodeLogLinkInfo(LogContext);
		}

		public void DecodeLogLinkInfo(string linkInfo)
		{
			if (!Logger.IsInit)
			{
				LogContext = _dummyItem;
				return;
			}

			LogContext = Logger.DecodeLogLinkInfo(linkInfo);
		}

		public Guid GetMsgId()
		{
			if (!Logger.IsInit)
				return Guid.Empty;

			return Logger.GetMsgId(LogContext);
		}

		public string GetMsgIdForDisplay()
		{
			if (!Logger.IsInit)
				return string.Empty;

			return Logger.GetMsgIdForDisplay(LogContext);
		}

        public void ConditionalClearContext()
        {
			if (!Logger.IsInit)
			{
				LogContext = null;
				return;
			}

			// The context is cleared only when configuration allows it. A null configuration
			// leaves the context in place.
			if (_config != null && _config.ConditionalClearContext)
			{
				LogContext = null;
			}
        }

        public void ConditionalClearContext(string userID, string sessionID)
        {
			if (!Logger.IsInit)
			{
				LogContext = null;
				return;
			}

            // After clearing, the user id and session id are added back, so the fresh context
            // starts with them. A null or empty id is not added.
            if(_config != null && _config.ConditionalClearContext)
            {
                LogContext = null;
                if(userID != null && userID.Length > 0)
                    Add(CoreProperty.AuthId1, userID);
                if(sessionID != null && sessionID.Length > 0)
                    Add(CoreProperty.SessionId, sessionID);
            }
        }
		#endregion
	}

	#endregion
}
