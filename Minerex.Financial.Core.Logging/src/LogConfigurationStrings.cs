/*
 * Holds the fixed names that the logging configuration section uses for its root section, nodes,
 * attributes and accepted values. The class is sealed and has a private constructor, so it only
 * serves as a holder for constants and cannot be created. Configuration reading and filter
 * serialization match these exact strings, so renaming a value changes which configuration text is
 * recognised, while renaming a constant only changes code.
 */
using System;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// This class defines the node, attribute and value names used in the logging configuration.
	/// </summary>
	public sealed class LogConfigurationStrings
	{
		/// <summary> Contains all special characters allowed for filter serialization </summary>
		public static readonly char[] CatSeparator = new Char[] {'|'};

		// Root Sections and attached nodes/values
		public const string ConfigurationRootSection = "Minerex.Financial.Core.Logging.ConfigurationSettings";
		
		/// <summary>
		/// Child nodes of the root section: one lists the sinks and one holds the process-wide
		/// defaults.
		/// </summary>
		public const string LogSinksNodeName = "LogSinks";
		public const string LogDefaultsNodeName = "LogDefaults";

		/// <summary>
		/// The VerboseLevel node takes one of the five level words that follow, from lowest to
		/// highest.
		/// </summary>
		public const string VerboseLevelNodeName = "VerboseLevel";
		public const string VeryLowVerbLevel = "VeryLow";
		public const string LowVerbLevel = "Low";
		public const string MediumVerbLevel = "Medium";
		public const string HighVerbLevel = "High";
		public const string VeryHighVerbLevel = "VeryHigh";

		/// <summary>
		/// Names of the settings under the defaults node. Each one matches a property of
		/// LogConfigSettings, such as synchronous mode, queue size, error log file, exception
		/// policy, shutdown timeout, dynamic filter file, thread id logging, process properties and
		/// conditional context clearing.
		/// </summary>
		public const string SyncModeNodeName = "SynchronousMode";
		public const string PreQueueFilterNodeName = "PreQueueFilter";
		public const string MaxLogQueueSizeNodeName = "MaxLogQueueSize";
		public const string FrameworkErrorLogFile = "FrameworkErrorLogFile";
		public const string FrameworkAllowExceptions = "FrameworkAllowExceptions";
		public const string AsyncModeTermTimeout = "AsyncModeTeminationTimeout";
		public const string EventCodeDistributionList = "EventCodeDistributionList";
		public const string EventCodeDistribution = "EventCodeDistribution";
        public const string DynamicFilterUpdateFile = "DynamicFilterUpdateFile";
        public const string AlwaysLogThreadID = "AlwaysLogThreadID";
        public const string ProcessProperties = "ProcessProperties";
        public const string ConditionalClearContext = "ConditionalClearContext";

		// Sink node and any subnodes/values
		public const string SinkNodeName = "LogSink";

		// Sinks
		public const string FlatFileSink = "FlatFile";
		/// <summary>
		/// The text in a sink's configuration is the string value, which can differ from the
		/// constant's name. For example, the native file sink is written as XmlFile and the service
		/// sink as TdlsNetwork.
		/// </summary>
		public const string NativeFileSink = "XmlFile";
		public const string ServiceSink = "TdlsNetwork";
		public const string ELBSink = "LoggingBlock";
		public const string EventLogSink = "EventLog";
		/// <summary>
		/// Category filters can be set on a whole sink or on a filter group inside it.
		/// </summary>
		public const string SinkCatFilterNodeName = "SinkCategoryFilter";
		public const string GroupCatFilterNodeName = "GroupCategoryFilter";

		/// <summary>
		/// Category names that can appear in those filters.
		/// </summary>
		public const string FatalCat = "FatalError";
		public const string ErrorCat = "Error";
		public const string SecurityCat = "Security";
		public const string WarningCat = "Warning";
		public const string InfoCat = "Info";
		public const string TraceLowCat = "TraceLow";
		public const string TraceHighCat = "TraceHigh";
		public const string AuditCat = "Audit";

		// Message Filters
		public const string MessageFiltersNodeName = "MessageFilters";
		/// <summary>
		/// Elements that make up a message filter group: a list of event codes and property filters
		/// that name a property, a value to match and a match type.
		/// </summary>
		public const string FilterGroup = "FilterGroup";
		public const string EventCodeList = "EventCodeList";
		public const string EventCodeElem = "eventcode";
		public const string PropertyFilter = "PropertyFilter";
		public const string Property = "property";
		public const string PropertyValue = "value";
		public const string PropertyValueToMatch = "valueToMatch";
		public const string PropertyMatchType = "matchType";
		
		/// <summary>
		/// Sink name and parameter elements, with NullSink as a recognised sink name.
		/// </summary>
		public const string NullSink = "NullSink";
		public const string SinkNameElem = "SinkName";
		public const string ParameterElem = "parameter";

		// Attribute declarations and values, which are specific to all nodes
		public const string TypeAttrib = "type";
		public const string NameAttrib = "name";
		public const string ValueAttrib = "value";

		// Logfile attributes
		public const string LogFilePathAttrib = "logfile";
		/// <summary>
		/// Attributes for file-based sinks: path, maximum size, number of rollovers, rollover time,
		/// timestamp format and the separators and prefix used when writing properties.
		/// </summary>
		public const string LogFileMaxSizeAttrib = "maxlogFilesize";
		public const string LogFileMaxRolloverAttrib = "maxrollovers";
		public const string LogFileRolloverTime = "rolloverTime";
		public const string TimeFormat = "timeFormat";

		public const string PropValSeparator = "propertyValueSeparator";
		public const string PropertyPrefix = "propertyPrefix";
		public const string LineSeparator = "lineSeparator";

		// ServiceSink attributes
		public const string ServiceIPAddressAttrib = "ipaddress";
		/// <summary>
		/// Connection attributes for the network service sink, together with its buffer size and
		/// reconnect interval.
		/// </summary>
		public const string ServicePortAttrib = "port";
		public const string ServiceBufSizeAttrib = "buffersize";
		public const string FunnelServiceReconnectInterval = "reconnectInterval";

		//LoggingBlockLibrary
		public const string LogBlockCategoryAttrib = "defaultcategory";
		/// <summary>
		/// Default category and priority that the logging block sink uses.
		/// </summary>
		public const string LogBlockPriorityAttrib = "defaultpriority";

		// EventLogSink attributes
		public const string EventLogSourceAttrib = "source";
		/// <summary>
		/// The event source and log name that the event log sink writes to.
		/// </summary>
		public const string EventLogNameAttrib = "logname";

		private LogConfigurationStrings()
		{
		}
	}
}
