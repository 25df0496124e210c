using System.Collections;
using Minerex.Financial.Core.Logging.Common;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// Holds the settings read from the application configuration section, or defaults when none
	/// are found. Collection properties create an empty table on first read, so callers never see
	/// null from them.
	/// </summary>
	internal sealed class LogConfigSettings
	{
		private string appName = string.Empty;
		private string appVersion = string.Empty;

		/// <summary>
		/// Bit mask over categories; which bit stands for which category is defined outside this
		/// class, so keep the mask and the category order in step.
		/// </summary>
		internal const uint DefaultCategoryFilter = 0x000000FC;     // By default, Info, Warning, Error and Fatal errors are logged
		private const VerboseLevel DefaultVerboseLevel = VerboseLevel.Medium;
		private VerboseLevel verboseLevel = VerboseLevel.Medium;
		/// <summary>
		/// Once set, distribution criteria are not loaded again for this settings object.
		/// </summary>
		private bool distCriteriaSet = false;   // track if distribution critera is set so we do not redo loading of critera
		
		private bool synchronousLogging = false;
		private bool preQueueFilter = false;
		/// <summary>
		/// Passed to LogQueue as its capacity when LogApi builds its own queue.
		/// </summary>
		private int maxLogQueueSize = 20000;
		// this is the time TDLS will wait on process shutdown to allow threads to finish flushing queues
		// -1 means TDLS does not have a timeout
		private int asyncModeTermTimeout = -1;
		private bool allowExceptions = false;
		
		/// <summary>
		/// Every sink the configuration defines, keyed for lookup; ContextItem.GetFilteredSinks
		/// hands out its values.
		/// </summary>
		private Hashtable configuredSinks = null;  // This is a complete map of all supported sinks. Event codes will be distributed here.
		/// <summary>
		/// May hold only some of the configured sinks, so a sink in ConfiguredSinks may still
		/// receive no event codes.
		/// </summary>
		private Hashtable distributionMap = null;  // This is the event code distribution. This may contain only a subset of the supported sinks

		private Hashtable processProperties = null;

		//Needed for framework event logging
		private RollingFile errorLogFile = null;

		//used to support dynamic filter updates
		private string dynamicFilterUpdateFile = string.Empty;

		private bool alwaysLogThreadId = false;

		/// <summary>
		/// True by default, so ConditionalClearContext on the helper clears the thread context
		/// unless the configuration turns it off.
		/// </summary>
		private bool conditionalClearContext = true;

		internal LogConfigSettings()
		{
		}

		internal string ApplicationName
		{
			get
			{
				return appName;
			}
			set
			{
				appName = value;
			}
		}

		internal string ApplicationVersion
		{
			get
			{
				return appVersion;
			}
			set
			{
				appVersion = value;
			}
		}

		internal bool DistributionCriteriaSet
		{
			get
			{
				return distCriteriaSet;
			}
			set
			{
				distCriteriaSet = value;
			}
		}

		internal VerboseLevel LogVerboseLevel
		{
			get
			{
				return verboseLevel;
			}
			set
			{
				verboseLevel = value;
			}
		}

		internal Hashtable ConfiguredSinks
		{
			get
			{
				// Lazy creation means the null check in ContextItem.GetFilteredSinks never fires
				// through this getter.
				if(configuredSinks == null)
					configuredSinks = new Hashtable();
				return configuredSinks;
			}

			set
			{
				configuredSinks = value;
			}
		}

		internal bool SynchronousLogging
		{
			get
			{
				return synchronousLogging;
			}
			set
			{
				synchronousLogging = value;
			}
		}

		internal bool PreQueueFilter
		{
			get
			{
				return preQueueFilter;
			}
			set
			{
				preQueueFilter = value;
			}
		}

		internal int MaxLogQueueSize
		{
			get
			{
				return maxLogQueueSize;
			}
			set
			{
				maxLogQueueSize = value;
			}
		}

		internal RollingFile ErrorLogFile
		{
			get
			{
				return errorLogFile;
			}

			set
			{
				errorLogFile = value;
			}
		}

		internal bool AllowExceptions
		{
			get
			{
				return allowExceptions;
			}
			set
			{
				allowExceptions = value;
			}
		}

		internal int AsyncModeTermTimeout
		{
			get
			{
				return asyncModeTermTimeout;
			}
			set
			{
				asyncModeTermTimeout = value;
			}
		}

		internal Hashtable DistributionMap
		{
			get
			{
				if(distributionMap == null)
					distributionMap = new Hashtable();
				
				return distributionMap;
			}
			set 
			{
				distributionMap = value;
			}
		}

		internal string DynamicFilterUpdateFile
		{
			get
			{
				return dynamicFilterUpdateFile;
			}
			set 
			{
				dynamicFilterUpdateFile = value;
			}
		}

		internal bool AlwaysLogThreadID
		{
			get
			{
				return alwaysLogThreadId;
			}
			set 
			{
				alwaysLogThreadId = value;
			}
		}

		internal Hashtable ProcessProperties
		{
			get
			{
				if(processProperties == null)
					processProperties = new Hashtable();
				return processProperties;
			}

			set 
			{
				processProperties = value;
			}
		}

		internal bool ConditionalClearContext
		{
			get
			{
				return conditionalClearContext;
			}
			set 
			{
				conditionalClearContext = value;
			}
		}

	}
}
