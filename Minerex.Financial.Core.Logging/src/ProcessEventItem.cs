using System;
using System.Net;
using System.Text;
using System.Diagnostics;

using Minerex.Financial.Core.Logging.Common;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// A singleton class that manages all information and the state related to a process.
	/// </summary>
	internal class ProcessEventItem : ContextItem
    {
		#region public properties

		/// <summary>
		/// Instance handle
		/// </summary>
		static internal ProcessEventItem Singleton
		{
			get
			{
				// The static field initializer already creates the instance, so this branch runs
				// only if _singleton was set back to null. The check is not locked, so concurrent
				// callers could each create an instance.
				if (_singleton == null)
				{
					_singleton = new ProcessEventItem();
				}
				return _singleton;
			}
		}

		/// <summary>
		/// Gets the unqualified process name
		/// </summary>
		internal string ProcessName
		{
			get
			{
				return _processName;
			}
		}

		/// <summary>
		/// Gets the process unique id
		/// </summary>
		internal int ProcessID
		{
			get
			{
				return _processID;
			}
		}

		/// <summary>
		/// Gets the account name that the process runs under
		/// </summary>
		internal string ProcessAcctName
		{
			get
			{
				return _processAcctName;
			}
		}

		/// <summary>
		/// Gets the host name of the current machine
		/// </summary>
		internal string HostName
		{
			get
			{
				return _hostName;
			}
		}

		/// <summary>
		/// Gets the IP address of the current machine
		/// </summary>
		internal string IPAddress
		{
			get
			{
				// If the address lookup failed in the constructor, this returns an empty string
				// rather than null.
				if (_ipAddress != null)
					return _ipAddress.ToString();
				return string.Empty;
			}
		}

        #endregion
		
		#region private fields

		string _processName = string.Empty;			// The unqualified process name
		string _processAcctName = string.Empty;		// The account name that the process runs under
		string _hostName = string.Empty;			// The host name of the machine on which the process is running
		IPAddress _ipAddress = null;				// The IP address of the machine on which the process is running
		string _msgId = string.Empty;
		int _processID = 0;							// The process identifier
		ContextItem _context = null;				// Contains custom process properties 
		DateTime _gmtStart = DateTime.MinValue;		// Process start time
		DateTime _gmtEnd = DateTime.MinValue;		// Process end time

		/// <summary>
		/// Created when the type is first used, so _gmtStart records the first access to this class
		/// rather than the true OS process start.
		/// </summary>
		internal static ProcessEventItem _singleton = new ProcessEventItem();	// The single instance

		#endregion

		#region private methods

		/// <summary>
		/// Private constructor to support singleton create 
		/// </summary>
		private ProcessEventItem()
		{
			try
			{
				// The start time is taken first so it is recorded even if the later lookups throw.
				_gmtStart = DateTime.UtcNow;
				Process process = Process.GetCurrentProcess();
				_processName = process.ProcessName;
				_processID = process.Id;
				_processAcctName = System.Environment.UserName;
				// Cleared before the DNS calls so that a failed lookup leaves the address null
				// rather than partly set.
				_ipAddress = null;

				_hostName = Dns.GetHostName();
				IPHostEntry entry = Dns.GetHostByName(_hostName);
				// Only the first address the resolver returns is used. An empty list throws here
				// and is logged like any other lookup failure.
				_ipAddress = entry.AddressList[0];
			}
			catch (Exception ex)
			{
				// Failures are only logged, so whatever fields were set before the exception keep
				// their values and the rest stay at their empty defaults.
				Utility.WriteError(string.Format("Unable to obtain process details: {0}", ex.ToString()), null);
			}
		}

		#endregion

		#region internal methods

		/// <summary>
		/// Process properties that will be written out to the sinks when the process ends.
		/// </summary>
		/// <param name="context"></param>
		internal void AddProperties(ContextItem context)
		{
			// This replaces any earlier properties rather than merging with them; the chain
			// becomes the starting point for the core properties added in PersistToSinks.
			_context =context;	
		}

        /// <summary>
        /// Completes the process by writing it out the the log sinks
        /// </summary>
        internal override void Complete()
        {
			// The end time is set before persisting so that PersistToSinks includes it via
			// SetEndTime.
			_gmtEnd = DateTime.UtcNow;

			LogApi api = LogApi.Singleton();
			if (api.ConfigSettings.SynchronousLogging)
			{
				SinkDistributor distributor = api.LogSinkDistributor as SinkDistributor;
				if (distributor != null)
				{
					// Locking the distributor keeps this process record from interleaving with
					// other messages being written through the same distributor.
					lock(distributor)
					{
						PersistEndTime(distributor);
					}
				}
			}
			else
			{
				//just queue this item.
				api.LoggerApi.QueueCompletedEvent(this);
			}
        }

		/// <summary>
		/// Gets the generated process message id
		/// </summary>
		/// <returns>The message id for this process</returns>
		internal string GetProcessMessageId()
		{
			if (_msgId == string.Empty)
			{
				string hostId = string.Empty;
				if (_ipAddress != null)
					hostId = _ipAddress.ToString();

				StringBuilder builder = new StringBuilder(hostId);
				builder.AppendFormat("-{0}-{1}", ProcessID, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:ffffZ"));
				_msgId = builder.ToString();
			}
			return _msgId;
		}
		
		/// <summary>
		/// Persists the event item
		/// </summary>
		/// <param name="sink">The log distributor</param>
		internal override void Persist(ILogSinkDistributor sink)
		{
			PersistToSinks(sink);
		}


		/// <summary>
		/// Persists the event item end time in case this is a service
		/// </summary>
		/// <param name="sink">The log distributor</param>
		internal override void PersistEndTime(ILogSinkDistributor sink)
		{
			PersistToSinks(sink);
		}

		private void PersistToSinks(ILogSinkDistributor sink)
		{
			// The distribution list must be set before the message starts, because the sink uses
			// it to decide where the message goes.
			sink.SinkDistributionList = GetFilteredSinks();
			
			sink.StartProcessMessage(GetProcessMessageId(), _gmtStart);
			LogConfigSettings settings = LogApi.Singleton().ConfigSettings;
			IContextBuilderApi ctxtApi = LogApi.Singleton().ContextApi;
			// The core properties are chained onto the configured process properties, so they
			// follow the custom ones in the context.
			ILogContext ctx = ctxtApi.Add(_context, CoreProperty.ApplicationName, settings.ApplicationName);
			ctx = ctxtApi.Add(ctx, CoreProperty.ApplicationVersion, settings.ApplicationVersion);
			ctx = ctxtApi.Add(ctx, CoreProperty.HostName, _hostName);
			ctx = ctxtApi.Add(ctx, CoreProperty.HostAddress, this.IPAddress);
			ctx = ctxtApi.Add(ctx, CoreProperty.ProcessAcctName, _processAcctName);
			ctx = ctxtApi.Add(ctx, CoreProperty.PID, _processID);
			ctx = ctxtApi.Add(ctx, CoreProperty.ProcessName, _processName);
			
			ContextItem contextItem = ctx as ContextItem;
			if (contextItem != null)
				contextItem.PersistProperties(sink);
			
			// A MinValue end time means Complete has not run, so a start-only record is written.
			if (_gmtEnd != DateTime.MinValue)
				sink.SetEndTime(_gmtEnd);

			sink.EndMessage();
		}

		#endregion
	}
}
