/*
 * Reads the logging configuration section into one LogConfigSettings object that the handler owns
 * and returns from Create. The LogSinks child goes to LogSinksSectionHandler, which was built with
 * that same settings object, and the LogDefaults child is walked element by element by
 * ParseDefaults and its helpers. Element and parameter names are compared case-insensitively.
 * Numeric values go through int.Parse, so non-numeric text throws out of Create, and invalid
 * distribution entries throw ApplicationException. Unknown names are reported through Utility and
 * otherwise skipped.
 */
using System;
using System.Xml;
using System.Collections;
using System.Configuration;
using Minerex.Financial.Core.Logging.Common;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// Contains configuration data
	/// </summary>
	public class LogConfigurationHandler : IConfigurationSectionHandler
	{
		readonly LogSinksSectionHandler sinkSectionHandler;
		readonly char[] quoteChars = new char[] {'\"'};

		/// <summary>
		/// Created once per handler and shared with the sink handler; each Create call adds to and
		/// returns this same instance rather than a fresh one.
		/// </summary>
		LogConfigSettings configSettings = null;

		/// <summary>
		/// Constructor - Inititializes LogConfigurationHandler instance
		/// </summary>
		public LogConfigurationHandler()
		{
			configSettings = new LogConfigSettings();
			sinkSectionHandler = new LogSinksSectionHandler(configSettings);
		}
		#region methods

		// Internal
		internal LogSinksSectionHandler SinkSectionHandler
		{
			get
			{
				return sinkSectionHandler;
			}
		}
		#endregion

		#region IConfigurationSectionHandler
		/// <summary>
		/// Parse the configuration
		/// </summary>
		/// <returns></returns>
		public object Create(object parent, object configContext, XmlNode section)
		{
			// LogSinks is handled before LogDefaults. ParseEventCodeDistList looks sink names up
			// in configSettings.ConfiguredSinks, so swapping this order changes what that lookup
			// sees.
			XmlNode node = section.SelectSingleNode("./LogSinks");
			
			if (node != null)
			{
				sinkSectionHandler.Parse(node as XmlElement);
			}

			node = section.SelectSingleNode("./LogDefaults");
			if (node != null)
			{
				ParseDefaults(node);
			}

			// Returned even when neither section is present, in which case it holds whatever
			// LogConfigSettings starts with.
			return configSettings;
		}
		#endregion
		
		/// <summary>
		/// Parse Log Defaults configuration.
		/// </summary>
		/// <param name="section">The section to be parsed</param>
		private void ParseDefaults(XmlNode section) 
		{
			// ChildNodes also yields XML comment nodes, named "#comment", which fall through to
			// the unknown-element branch below.
			foreach (XmlNode node in section.ChildNodes)
			{
				if (string.Compare("VerboseLevel", node.Name, true) == 0)
				{
					ParseVerboseLevel(node.InnerText);
				}
				else if(string.Compare("SynchronousMode", node.Name, true) == 0)
				{
					// Boolean elements accept only "true" or "false" in any letter case. InnerText
					// is not trimmed, so " true " or "yes" leaves the setting unchanged without
					// any message.
					if (string.Compare(bool.FalseString, node.InnerText, true) == 0)
					{
						this.configSettings.SynchronousLogging = false;
					}
					else if (string.Compare(bool.TrueString, node.InnerText, true) == 0)
					{
						this.configSettings.SynchronousLogging = true;	
					}
					
				}
				else if (string.Compare("PreQueueFilter", node.Name, true) == 0)
				{
					if (string.Compare(bool.FalseString, node.InnerText, true) == 0)
					{
						this.configSettings.PreQueueFilter = false;
					}
					else if (string.Compare(bool.TrueString, node.InnerText, true) == 0)
					{
						this.configSettings.PreQueueFilter = true;
					}
				}
				else if (string.Compare("MaxLogQueueSize", node.Name, true) == 0)
				{
					int n = int.Parse(node.InnerText);
					// Zero or negative sizes are ignored and keep the current value.
					if (n > 0)
					{
						this.configSettings.MaxLogQueueSize = n;
					}					
				}
				else if (string.Compare("FrameworkErrorLogFile", node.Name, true) == 0)
				{
					ParseErrorLogSettings(node.ChildNodes);
				}
				else if (string.Compare("FrameworkAllowExceptions", node.Name, true) == 0)
				{
					if (string.Compare(bool.FalseString, node.InnerText, true) == 0)
					{
						this.configSettings.AllowExceptions = false;
					}
					else if (string.Compare(bool.TrueString, node.InnerText, true) == 0)
					{
						this.configSettings.AllowExceptions = true;	
					}
				}
				else if (string.Compare("AsyncModeTeminationTimeout", node.Name, true) == 0)
				{
					int n = int.Parse(node.InnerText);
					// Accepts zero and above, or exactly -1; for example -1 is stored while -5 is
					// ignored.
					if (n >= 0 || n == -1)
					{
						this.configSettings.AsyncModeTermTimeout = n;
					}					
				}
                else if (string.Compare("EventCodeDistributionList", node.Name, true) == 0)
				{
                    this.configSettings.DistributionMap = ParseEventCodeDistList(node.ChildNodes);
					// The map is replaced on each such element, but DistributionCriteriaSet is
					// only ever raised here, so an empty list leaves it as it was.
					if (configSettings.DistributionMap.Count > 0)
					{ 	
					    this.configSettings.DistributionCriteriaSet = true;	
					}
				}
				else if (string.Compare("DynamicFilterUpdateFile", node.Name, true) == 0)
				{
					this.configSettings.DynamicFilterUpdateFile = node.InnerText;
				}
                else if (string.Compare("AlwaysLogThreadID", node.Name, true) == 0)
                {
                    if (string.Compare(bool.FalseString, node.InnerText, true) == 0)
                    {
                        this.configSettings.AlwaysLogThreadID = false;
                    }
                    else if (string.Compare(bool.TrueString, node.InnerText, true) == 0)
                    {
                        this.configSettings.AlwaysLogThreadID = true;
                    }
                }
				else if (string.Compare("ProcessProperties", node.Name, true) == 0)
				{
					ParseProcessProperties(node.ChildNodes);
				}
				else if (string.Compare("ConditionalClearContext", node.Name, true) == 0)
				{
					if (string.Compare(bool.FalseString, node.InnerText, true) == 0)
					{
						this.configSettings.ConditionalClearContext = false;
					}
					else if (string.Compare(bool.TrueString, node.InnerText, true) == 0)
					{
						this.configSettings.ConditionalClearContext = true;				
					}		
				}
				else
				{
                    // Unknown elements are logged as information rather than warnings, and parsing
                    // continues.
                    Utility.WriteInfo(
						string.Format("Unknown element {0} found in logging configuration", node.Name), 
						null);
				}
			}
		}

		/// <summary>
		/// Parses the verbose level element from configuration file.
		/// </summary>
		/// <param name="level"></param>
		private void ParseVerboseLevel(string level)
		{
			if (level == null) 
				return;

			// Starting from the current level means an unrecognized value keeps it. Matching trims
			// and ignores case, so " high " becomes VerboseLevel.High.
			VerboseLevel verboseLevel = this.configSettings.LogVerboseLevel;
			if (string.Compare(level.Trim(), "VeryLow", true) == 0)
			{
				verboseLevel = VerboseLevel.VeryLow;
			}
			else if (string.Compare(level.Trim(), "Low", true) == 0)
			{
				verboseLevel = VerboseLevel.Low;
			}
			else if (string.Compare(level.Trim(), "Medium", true) == 0)
			{
				verboseLevel = VerboseLevel.Medium;
			}
			else if (string.Compare(level.Trim(), "High", true) == 0)
			{
				verboseLevel = VerboseLevel.High;
			}
			else if (string.Compare(level.Trim(), "VeryHigh", true) == 0)
			{
				verboseLevel = VerboseLevel.VeryHigh;
			}
			else
			{
				Utility.WriteWarning(
					string.Format("Invalid value {0} found in verbosity level configuration", level.Trim()), 
					null);
			}
			
			this.configSettings.LogVerboseLevel = verboseLevel;
		}

		/// <summary>
		/// Parse the error file log settings
		/// </summary>
		/// <param name="paramNodes"></param>
		private void ParseErrorLogSettings(XmlNodeList paramNodes)
		{
			string errFile = string.Empty;
			// The defaults are those of the file sinks: 5 MB and one rollover.
			int fileSize = LogSinksSectionHandler.DefaultMaxFileSize;
			int numRollovers = LogSinksSectionHandler.DefaultMaxRollovers;

			XmlElement element = null;
			string paramName = string.Empty;

			foreach (XmlNode node in paramNodes)
			{
				// Only parameter children count, each identified by its name and value attributes;
				// a later logfile parameter overrides an earlier one.
				if (string.Compare("parameter", node.Name, true) == 0)
				{
					element = node as XmlElement;
					if (element != null)
					{
						paramName = element.GetAttribute("name");
						if (string.Compare(paramName, "logfile", true) == 0)
						{
							errFile = element.GetAttribute("value");
						}
						else if (string.Compare(paramName, "maxlogFilesize", true) == 0)
						{
							// A missing value attribute gives an empty string, which int.Parse
							// rejects with FormatException; values of zero or less keep the
							// default.
							int n = int.Parse(element.GetAttribute("value"));
							if (n > 0)
							{
								fileSize = n;
							}
						}
						else if (string.Compare(paramName, "maxrollovers", true) == 0)
						{
							int n = int.Parse(element.GetAttribute("value"));
							if (n > 0)
							{
								numRollovers = n;
							}
						}
						else
						{
							Utility.WriteWarning(string.Format("Unknown parameter {0} found in error log file configuration", 
									paramName), null);
						}
					}
				}
			}

			// Without a logfile parameter the existing ErrorLogFile is left untouched, so size and
			// rollover parameters alone have no effect.
			if (errFile == string.Empty) 
				return;
			this.configSettings.ErrorLogFile = new RollingFile(errFile, fileSize, numRollovers);
		}

		/// <summary>
		/// Parses event code distribution list section of configuration and returns a dictionary containing
		/// event code and array list of log sink(s) where each log sink is an instance of an Event Log Source 
		/// </summary>
		/// <param name="eventCodeDistList">The event code distribution list section</param>
		/// <returns>The dictionary of event code and list of event log sources</returns>
		private Hashtable ParseEventCodeDistList(XmlNodeList eventCodeDistList)
		{
			Hashtable distributionMap = new Hashtable();

			Hashtable definedSinks = configSettings.ConfiguredSinks;
			
			foreach (XmlNode node in eventCodeDistList)
			{
				if (string.Compare("EventCodeDistribution", node.Name, true) == 0)
				{
					string eventCode=null;
					ArrayList sinkList = new ArrayList();
					bool bNullSinkMarked = false, bSinkMarked=false;
					foreach(XmlNode evtCodeNode in node.ChildNodes)
					{
                        if (string.Compare(evtCodeNode.Name, "eventcode", true) == 0)
						{
							eventCode = evtCodeNode.InnerText;
						}
						else if (string.Compare(evtCodeNode.Name, "SinkName", true) == 0)
						{
							// Only double quotes are stripped at each end, so "\"FileSink1\""
							// resolves as FileSink1; surrounding spaces are kept.
							string sinkName = evtCodeNode.InnerText.TrimStart(quoteChars).TrimEnd(quoteChars);
							LogSink existingSink = null;
							if(definedSinks.ContainsKey(sinkName))
								existingSink = definedSinks[sinkName] as LogSink;
							// Also reached when the name maps to an object that is not a LogSink,
							// since the as cast then yields null.
							if(existingSink == null)
								throw new ApplicationException("The sink specified in the EventCodeDistribution configuration does not exist: " + evtCodeNode.InnerText);
							sinkList.Add(existingSink);
							bSinkMarked = true;
						}
						else if(string.Compare(evtCodeNode.Name, "NullSink", true) == 0)
						{
							// NullSink marks the entry as valid without adding a sink, producing
							// an empty list that maps the event code to no sinks.
							bNullSinkMarked=true;
							bSinkMarked=true;
						}
						else
                        {
                            Utility.WriteWarning(string.Format("Unknown element {0} found in EventCodeDistribution configuration", evtCodeNode.Name), null);
						}
					}
					// These checks run after all children are read: a missing eventcode, no
					// SinkName or NullSink, or both kinds together each abort parsing with
					// ApplicationException.
					if(eventCode == null)
						throw new ApplicationException("A event code must be specified in EventCodeDistribution configuration"); 
					if(!bSinkMarked)
						throw new ApplicationException("Atleast one SinkName element or a NullSink element  must be specified in a EventCodeDistribution configuration");
					if(bNullSinkMarked && sinkList.Count != 0)
						throw new ApplicationException("The following configuration elements are mutually exclusive in a EventCodeDistribution configuration - SinkName and NullSink");
					// Hashtable.Add throws ArgumentException if the same event code appears in two
					// entries; repeated eventcode children inside one entry just keep the last.
					distributionMap.Add(eventCode, sinkList);
				}
				else
				{
                    Utility.WriteWarning(string.Format("Unknown element {0} found in EventCodeDistributionList configuration", node.Name), null);
				}
			}
			return distributionMap;
		}

		/// <summary>
		/// Method that parses the ProcessProperties section.
		/// </summary>
		/// <param name="propNodes">XML Property nodes</param>
		private void ParseProcessProperties(XmlNodeList propNodes)
		{
            // A new table each time, so a second ProcessProperties element replaces the first
            // rather than merging with it.
            Hashtable propertyList = new Hashtable();

			string propName = string.Empty;
			string propVal = string.Empty;
			XmlElement element = null;
			
			foreach (XmlNode node in propNodes)
			{
				if (string.Compare("property", node.Name, true) == 0)
				{
					element = node as XmlElement;
					if (element != null)
					{
						propName = element.GetAttribute("name");
						propVal = element.GetAttribute("value");
						// Properties without a name are skipped; a repeated name keeps its last
						// value, and a missing value attribute stores an empty string.
						if (propName!= null && propName.Length > 0)
						{
							propertyList[propName] = propVal;	
						}
					}
				}
			}
			this.configSettings.ProcessProperties = propertyList;
		}
   }
}
