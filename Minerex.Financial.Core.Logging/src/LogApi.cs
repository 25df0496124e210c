using System;
using System.Configuration;
using Utility = Minerex.Financial.Core.Logging.Common.Utility;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// Process-wide holder of settings, queue, sink distributor and the logger and context builders
	/// built from them.
	/// </summary>
	internal class LogApi
	{
		/// <summary>
		/// This must be called in the prject's AssemblyInfo.cs or in the initial startup procedure
		/// of the application that uses TDLS.  A static constructor will not do it, because the
		/// constructor declaration in the cs file is not guaranteed to be the first time 
		/// the clr loads the module, depending on what is referenced first within the executable
		/// </summary>
		/// <param name="forceReset"> if true, ignore if the singleton has already been created </param>
		internal static LogApi Singleton(bool forceReset, LogConfigSettings configSettings, ILogQueue queue, ILogSinkDistributor sinkDistributor)
		{			
			// Double-checked creation: the outer test skips the lock once an instance exists, the
			// inner test stops two threads that both passed the outer test from building twice.
			if(forceReset || _singleton == null)
			{
				lock(padlock)
				{
					// With forceReset every caller builds a fresh instance, and anyone still
					// holding the old one keeps its old queue and settings.
					if(forceReset || _singleton == null)
					{
						_singleton = new LogApi(configSettings, queue, sinkDistributor);
					}
				}
			}
			
			return _singleton;
		}

		internal static LogApi Singleton()
		{
			// Null arguments make the constructor read the configuration section and build its own
			// queue and distributor.
			return Singleton(false, null, null, null);
		}

		private static LogApi _singleton = null;
		private static readonly object padlock = new object();
		/// <summary>
		/// Static, so after one failed parse every later construction in the process uses defaults
		/// instead of parsing again.
		/// </summary>
		private static bool configurationParsingFailed = false;

		IContextBuilderApi _contextAPI = null;
		ILoggerApi _loggerAPI = null;
		ILogQueue _logQueue = null;
		ILogSinkDistributor _sinkDistributor = null;
		LogConfigSettings _configSettings = null;
		DynamicFilterFileWatcher _filterUpdateListener = null;

		/// <summary> External callers should obtain the instance through Singleton, which creates it
		/// within a resource-locking critical section. (ie - double locking mechanism)
		/// The constructor is internal so that tests can supply their own settings, queue and distributor.
		/// </summary>
		internal LogApi(LogConfigSettings configSettings, ILogQueue queue, ILogSinkDistributor sinkDistributor)
		{
			if(configSettings == null)
			{
				// A later construction after a failed parse reports the error and carries on with
				// defaults rather than throwing again.
				if(configurationParsingFailed)
				{
					configSettings = new LogConfigSettings();
					Utility.WriteError("Parsing of TDLS configuration data failed, using default configuration.", null);
				}
				else 
				{
					try
					{
						configSettings = ConfigurationSettings.GetConfig(LogConfigurationStrings.ConfigurationRootSection) as LogConfigSettings;
						if(configSettings == null)
						{
							configSettings = new LogConfigSettings();
							Utility.WriteInfo("No TDLS configuration data found, using default configuration.", null);
						}
					}
					catch(Exception e)
					{
						// Set before rethrowing so the next attempt, including a forced reset,
						// falls back to defaults.
						configurationParsingFailed = true;
						Utility.WriteError(e, null);
						throw;
					}
				}
			}
			_configSettings = configSettings;

			if(queue != null)
				_logQueue = queue;
			else
				_logQueue = new LogQueue(_configSettings.MaxLogQueueSize);
			
			if(sinkDistributor != null)
				_sinkDistributor = sinkDistributor;
			else
				_sinkDistributor = new SinkDistributor(_configSettings.SynchronousLogging);

			_contextAPI = new ContextBuilderApi();
			_loggerAPI = new LoggerApi(_logQueue, _configSettings);

			// If the Update file is configured, start a dynamic file watcher 
			if(_configSettings.DynamicFilterUpdateFile != null && _configSettings.DynamicFilterUpdateFile.Length > 0)
			{
				// The watcher needs the concrete SinkDistributor; an injected distributor of
				// another type reaches it as null.
				_filterUpdateListener = new DynamicFilterFileWatcher(_configSettings, _sinkDistributor as SinkDistributor);
			}
		}

        #region Fields

		internal IContextBuilderApi ContextApi
		{
			get
			{
				return _contextAPI;
			}
		}

		internal ILoggerApi LoggerApi
		{
			get
			{
				return _loggerAPI;
			}
		}

		internal ILogQueue Queue
		{
			get
			{
				return _logQueue;
			}
		}

		internal ILogSinkDistributor LogSinkDistributor
		{
			get
			{
				return _sinkDistributor;
			}
		}

		internal LogConfigSettings ConfigSettings
		{
			get
			{
				return _configSettings;
			}
		}

		internal DynamicFilterFileWatcher FilterUpdateListener
		{
			get
			{
				return _filterUpdateListener;
			}
		}
	
		#endregion
	}
}
