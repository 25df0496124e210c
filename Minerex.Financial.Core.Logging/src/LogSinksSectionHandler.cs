/*
 * Reads the sink part of the logging XML configuration and turns each LogSink child element into a
 * sink object, then stores the whole set, keyed by sink name, in the shared LogConfigSettings.
 * Parse picks a builder from the element's type attribute: file (XmlFile or FlatFile), network
 * service, logging block or event log. Each builder walks its parameter children, an optional
 * SinkCategoryFilter and optional MessageFilters, checks the required values, builds the sink and
 * attaches its SinkFilterManager. Shared helpers parse category strings, filter groups, property
 * filters, event code lists and rollover times. Unknown elements, parameters and categories only
 * produce warnings, while missing required values, bad numbers and bad times throw.
 */
#region Using directives

using System;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Xml;
using System.Collections;
using Minerex.Financial.Core.Logging.Common;

#endregion

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// Class that parses & processes the log sink section of the log configuration section.
	/// </summary>
	internal sealed class LogSinksSectionHandler
	{
		/// <summary>
		/// Each default applies only when its parameter is absent or not positive; for example the
		/// file size default is 5 * 1024 * 1024 = 5,242,880.
		/// </summary>
		internal const int  DefaultMaxFileSize				= 5 * 1024 * 1024;
		internal const int  DefaultBufSize					= 1024;
		internal const int  DefaultMaxRollovers				= 1;
		internal const int	DefaultFunnelServiceReconnectInterval	= 30000; // 30s

		/// <summary>
		/// ProcessFilePathVars replaces these placeholders in a file sink's logfile path, matching
		/// them case-sensitively; the date and time formats are applied with the invariant culture,
		/// giving eight digits each (year, month, day and hours, minutes, seconds, hundredths).
		/// </summary>
		internal const string FilePathDateVarStr		= "$INSTANCEDATE$";
		internal const string FilePathTimeVarStr		= "$INSTANCETIME$";
		internal const string FilePathRandomVarStr		= "$RANDOM$";
		internal const string FilePathDateFormat		= "yyyyMMdd"; // used for $INSTANCEDATE$
		internal const string FilePathTimeFormat		= "HHmmssff"; // use for $INSTANCETIME$

		/// <summary>
		/// Tells CreateFileSink which class to build: the "XmlFile" type maps to NativeFile and
		/// "FlatFile" maps to FlatFile.
		/// </summary>
		internal enum FileSinkType
		{
			FlatFile	= 0,
			NativeFile	= 1
		}

		/// <summary>
		/// Receives the finished name-to-sink table at the end of Parse; the object is the one
		/// passed in by the caller that created this handler.
		/// </summary>
		private readonly LogConfigSettings	configSettings;

		/// <summary>
		/// Sets up the LogSinksSectionHandler to handle configuring the sinks.
		/// </summary>
		/// <param name="configSettings"> The configuration settings object.</param>
		internal LogSinksSectionHandler( LogConfigSettings configSettings )
		{
			this.configSettings = configSettings;
		}

		/// <summary>
		/// A null section returns early and leaves configSettings untouched. Only direct children
		/// of the section are examined, and element names and the type attribute are compared
		/// case-insensitively. ConfiguredSinks is replaced only after the loop finishes, so an
		/// exception from any builder leaves the earlier value in place.
		/// </summary>
		internal void Parse( XmlElement section )
		{
			if ( section == null )
			{
				return;
			}

			//Parse Log Sink elements
			XmlElement sinkElem;
			string		type;

			// Keyed by each sink's SinkName so sinks can be looked up by name.
			Hashtable logSinks = new Hashtable();

			foreach(XmlNode snkNode in section.ChildNodes)
			{
				if ( string.Compare( "LogSink", snkNode.Name, true ) == 0 )
				{
					
					// Nodes that are not elements but still reach this branch are skipped. XML
					// comment nodes have the name "#comment", so they fall to the warning branch
					// below instead.
					sinkElem = snkNode as XmlElement;	
					if ( sinkElem == null )
					{
						continue;
					}

					//A sink's creation is deferred till the end of its iteration
					// so that the message filters are obtained before creation

					ILogSink configSink = null;

					//Get the type					
					type = sinkElem.GetAttribute( "type" );

					// GetAttribute returns an empty string when type is missing, so such an
					// element matches no branch, produces a warning and adds no sink.
					if ( string.Compare(type,"XmlFile", true) == 0 )
					{
                        configSink = CreateFileSink(sinkElem,FileSinkType.NativeFile);					
					}
					else if(string.Compare(type,"FlatFile", true) == 0)
					{
                        configSink = CreateFileSink(sinkElem,FileSinkType.FlatFile);					
					}
					else if ( string.Compare(type,"TdlsNetwork", true) == 0 )
					{
						configSink = CreateNativeServiceSink(sinkElem);
					}
					else if ( string.Compare(type,"LoggingBlock", true) == 0 )
					{
						configSink = CreateLoggingBlockSink(sinkElem);
					}
					else if ( string.Compare( type, "EventLog", true) == 0 )
					{
						configSink = CreateEventLogSink(sinkElem);
					}
					else
					{
						Utility.WriteWarning(string.Format("Unknown sink type {0} found in logging configuration",type),null);
					}
					if (configSink != null)
					{
						// Hashtable.Add throws ArgumentException when two sinks share a SinkName,
						// which aborts the whole Parse.
						logSinks.Add( configSink.SinkName , configSink );
					}
				}
				else
				{
					//Cannot handle this element type. Warn
					Utility.WriteWarning(string.Format("Unknown element {0} found in logging sink configuration",snkNode.Name),null);
				}
			}

			configSettings.ConfiguredSinks = logSinks;
		}

        /// <summary>
        /// Reads name/value parameter elements; a repeated parameter overwrites the earlier one.
        /// Numeric parameters go through int.Parse, so non-numeric text throws FormatException,
        /// while zero or negative values keep the defaults. Both logfile and SinkName are required.
        /// The time format, separators and prefix are passed only to the flat file sink.
        /// </summary>
        private ILogSink CreateFileSink(XmlElement sinkElem,FileSinkType sinkType)
        {
            string filePath				= string.Empty;
            int maxFileSize				= DefaultMaxFileSize;
            int maxRollovers			= DefaultMaxRollovers;
            string	logName				= string.Empty;
			string fileTimeFormat		= "yyyy-MM-dd HH:mm:ss:ffffZ";
			string fileLineSeparator	= "----------------------------------------";
			string filePropertyValueSeparator = "=";
			string filePropertyPrefix	= "    ";
			// Stays TimeSpan.MaxValue unless a rolloverTime parameter is given, and is passed to
			// the sink as is.
			TimeSpan fileRolloverTime	= TimeSpan.MaxValue;

			// Starts with the manager's default category filter. A SinkCategoryFilter child
			// replaces that filter, and groups from MessageFilters are marked permanent, so
			// ResetFilterGroups and RemoveAllFilterUpdates keep them later.
			SinkFilterManager sinkFilterMgr = new SinkFilterManager();
			XmlElement childElem = null;

			foreach(XmlNode childNode in sinkElem.ChildNodes)
			{
				if ( string.Compare( "parameter", childNode.Name, true) == 0 )
				{
					childElem = childNode as XmlElement;
					if ( childElem == null )
					{
						continue;
					}

					string attrName = childElem.GetAttribute( "name" );
					if ( string.Compare( attrName, "logfile", true) == 0 )
					{		
						filePath = childElem.GetAttribute("value");
					}	
					else if ( string.Compare( attrName, "SinkName", true) == 0 )
					{		
						logName = childElem.GetAttribute("value");
					}	
					else if ( string.Compare( attrName, "maxlogFilesize",true) == 0 )
					{		
						// For example, "0" or "-5" leaves 5,242,880, and "abc" throws
						// FormatException.
						int tempFileSize = int.Parse(childElem.GetAttribute("value"));
						if (tempFileSize > 0)
						{
							maxFileSize = tempFileSize;
						}							
					}	
					else if ( string.Compare( attrName, "maxrollovers", true) == 0 )
					{		
						int tempRollovers = int.Parse(childElem.GetAttribute("value"));
						if (tempRollovers > 0)
						{
							maxRollovers = tempRollovers;								
						}
					}
					else if ( string.Compare( attrName, "rolloverTime", true) == 0 )
					{		
						fileRolloverTime = ParseTime(childElem.GetAttribute("value"));
					}
					else if ( string.Compare( attrName, "timeFormat", true) == 0 )
					{		
						fileTimeFormat = childElem.GetAttribute("value");
					}
					else if ( string.Compare( attrName, "propertyValueSeparator", true) == 0 )
					{		
						filePropertyValueSeparator = childElem.GetAttribute("value");
					}
					else if ( string.Compare( attrName, "propertyPrefix", true) == 0 )
					{		
						filePropertyPrefix = childElem.GetAttribute("value");
					}
					else if ( string.Compare( attrName, "lineSeparator", true) == 0 )
					{		
						fileLineSeparator = childElem.GetAttribute("value");
					}
					else
					{
						//Unknown Attribute
						Utility.WriteWarning(string.Format("Unknown parameter {0} found in file sink configuration",attrName),null);						
					}
				}
				else if ( string.Compare( "SinkCategoryFilter" ,childNode.Name, true) == 0)
				{
					// If several SinkCategoryFilter elements appear, the last one wins; empty
					// inner text makes ParseCategoryFilter throw.
					sinkFilterMgr.SinkCategoryFilter = new CategoryFilter(ParseCategoryFilter(childNode.InnerText));
				}
				else if ( string.Compare( "MessageFilters" ,childNode.Name, true) == 0)
				{
					//the sink's filters were defined in config
					bool isPermanent = true;
					// ResetFilterGroups keeps the permanent groups already held. Because of that,
					// several MessageFilters elements accumulate, with the newest groups placed
					// first.
					ArrayList permFilterGroups = ParseFilterGroups(childNode.ChildNodes,isPermanent);
					sinkFilterMgr.ResetFilterGroups(permFilterGroups);
				}
				else
				{
					Utility.WriteWarning(string.Format("Unknown element {0} found in file sinkconfiguration",childNode.Name),null);
				}
			}

			// GetAttribute returns an empty string for a missing attribute, so both absent and
			// empty values fail here.
			if (filePath == string.Empty)
			{
				throw new System.ApplicationException("A path for the log file must be specified in a file sink");
			}
			if (logName == string.Empty)
			{
				throw new System.ApplicationException("A name must be specified for a file sink");
			}
			LogSink sink = null;
			// Path placeholders are expanded once, here, so the date, time and random parts
			// reflect when the configuration was parsed.
			switch(sinkType)
			{
				case FileSinkType.NativeFile :
					sink = new NativeFileSink(logName,ProcessFilePathVars(filePath),
						maxFileSize,maxRollovers,fileRolloverTime);
					break;
				case FileSinkType.FlatFile :
					sink = new FlatFileSink(logName,ProcessFilePathVars(filePath),
						maxFileSize, maxRollovers,fileRolloverTime,
						fileTimeFormat,filePropertyPrefix,filePropertyValueSeparator,fileLineSeparator);
					break;
				default:					
					sink = null;
					break;
			}

			//Now set the filters
			sink.FilterManager = sinkFilterMgr;

			return sink;			
        }

        /// <summary>
        /// Needs ipaddress, port and SinkName. Port starts at -1 and only a positive value replaces
        /// it, so a missing, zero or negative port fails the check after the loop. Buffer size and
        /// reconnect interval keep their defaults unless a positive value is given.
        /// </summary>
        private ILogSink CreateNativeServiceSink(XmlElement sinkElem)
        {
            IPAddress IpAd				= null;	
            int portNo					= -1;
            int buffSize				= DefaultBufSize;
            int reconnectInterval		= DefaultFunnelServiceReconnectInterval;

            string snkName				= string.Empty;
			
			SinkFilterManager sinkFilterMgr = new SinkFilterManager();
			XmlElement childElem = null;
			foreach(XmlNode childNode in sinkElem.ChildNodes)
			{
				if ( string.Compare( "parameter", childNode.Name, true) == 0 )
				{
					childElem = childNode as XmlElement;
					if ( childElem == null )
					{
						continue;
					}

					string attrName = childElem.GetAttribute( "name" );
					if ( string.Compare( attrName, "ipaddress", true ) == 0 )
					{		
						string hostAdr			= childElem.GetAttribute("value");			
						// The name is resolved during parsing and the first address returned is
						// used, so a resolution failure makes Parse throw.
						IPHostEntry hostEntry	= Dns.Resolve(hostAdr);
						IPAddress[] addList		= hostEntry.AddressList;
						IpAd					= addList[0];
					}
					else if ( string.Compare( attrName, "SinkName",true) == 0 )
					{		
						snkName = childElem.GetAttribute("value");
					}						
					else if ( string.Compare( attrName, "port", true ) == 0 )
					{		
						int tempPortNo = int.Parse(childElem.GetAttribute("value"));
						if (tempPortNo > 0)
						{
							portNo = tempPortNo;
						}							
					}	
					else if ( string.Compare( attrName, "buffersize", true ) == 0 )
					{		
						int tempBufSize = int.Parse(childElem.GetAttribute("value"));
						if (tempBufSize > 0)
						{
							buffSize = tempBufSize;								
						}
					}
					else if ( string.Compare( attrName, "reconnectInterval", true ) == 0 )
					{		
						int tempReconnectInterval = int.Parse(childElem.GetAttribute("value"));
						if (tempReconnectInterval > 0)
						{
							reconnectInterval = tempReconnectInterval;								
						}
					}
					else
					{
						//Unknown Attribute
						Utility.WriteWarning(string.Format("Unknown parameter {0} found in service sink configuration",attrName),null);						
					}
				}
				else if ( string.Compare( "SinkCategoryFilter" ,childNode.Name, true) == 0)
				{
					sinkFilterMgr.SinkCategoryFilter = new CategoryFilter(ParseCategoryFilter(childNode.InnerText));
				}
				else if ( string.Compare( "MessageFilters" ,childNode.Name, true) == 0)
				{
					//the sink's filters were defined in config
					bool isPermanent = true;
					ArrayList permFilterGroups = ParseFilterGroups(childNode.ChildNodes,isPermanent);
					sinkFilterMgr.ResetFilterGroups(permFilterGroups);
				}
				else
				{
					Utility.WriteWarning(string.Format("Unknown element {0} found in service sink configuration",childNode.Name),null);
				}
			}

			// For example, port="0" leaves portNo at -1 and throws here, as does a missing
			// ipaddress parameter.
			if ( ( IpAd == null ) || (portNo < 0 ) || ( buffSize < 0) )
			{
				throw new System.ApplicationException(string.Format("A valid IP address, port and buffer size must be specified for a {0} sink.","TdlsNetwork"));
			}

			if (snkName == string.Empty)
			{
				throw new System.ApplicationException(string.Format("A name must be specified for a {0} sink","TdlsNetwork"));
			}

			LogSink sink = new NativeServiceSink(snkName,new IPEndPoint(IpAd,portNo),
												buffSize, reconnectInterval);

			//Now set the filters
			sink.FilterManager = sinkFilterMgr;

			return sink;
        }

        /// <summary>
        /// Only SinkName is required. The defaultcategory and defaultpriority values are passed on
        /// unchecked, and priority stays -1 when no defaultpriority is given.
        /// </summary>
        private ILogSink CreateLoggingBlockSink(XmlElement sinkElem)
        {
			string logSource = string.Empty;
            int priority	 = -1;
            string snkName	 = string.Empty;
			
			SinkFilterManager sinkFilterMgr = new SinkFilterManager();
			XmlElement childElem = null;
			foreach(XmlNode childNode in sinkElem.ChildNodes)
			{
				if ( string.Compare( "parameter", childNode.Name, true) == 0 )
				{
					childElem = childNode as XmlElement;
					if ( childElem == null )
					{
						continue;
					}

					string attrName = childElem.GetAttribute( "name" );
					if ( string.Compare( attrName, "defaultcategory", true ) == 0 )
					{		
						logSource = childElem.GetAttribute("value");			
					}
					else if ( string.Compare( attrName, "SinkName",true) == 0 )
					{		
						snkName = childElem.GetAttribute("value");
					}															
					else if ( string.Compare( attrName, "defaultpriority", true ) == 0 )
					{		
						priority = int.Parse(childElem.GetAttribute("value"));										
					}					
					else
					{
						//Unknown Attribute
						Utility.WriteWarning(string.Format("Unknown parameter {0} found in logging block sink configuration",attrName),null);						
					}
				}
				else if ( string.Compare( "SinkCategoryFilter" ,childNode.Name, true) == 0)
				{
					sinkFilterMgr.SinkCategoryFilter = new CategoryFilter(ParseCategoryFilter(childNode.InnerText));
				}
				else if ( string.Compare( "MessageFilters" ,childNode.Name, true) == 0)
				{
					//the sink's filters were defined in config
					bool isPermanent = true;
					ArrayList permFilterGroups = ParseFilterGroups(childNode.ChildNodes,isPermanent);
					sinkFilterMgr.ResetFilterGroups(permFilterGroups);
				}
				else
				{
					Utility.WriteWarning(string.Format("Unknown element {0} found in logging block sink configuration",childNode.Name),null);
				}
			}

			if (snkName == string.Empty)
			{
				throw new System.ApplicationException(string.Format("A name must be specified for a {0} sink","LoggingBlock"));
			}

			LogSink sink = new LoggingBlockSink(snkName,logSource,priority);

			//Now set the filters
			sink.FilterManager = sinkFilterMgr;

			return sink;            
        }

        /// <summary>
        /// SinkName and source are required, while logname may stay empty and is passed to
        /// EventLogSink as is.
        /// </summary>
        private ILogSink CreateEventLogSink(XmlElement sinkElem)
        {
			string snkName = string.Empty;
            string logSource = string.Empty;
            string logName   = string.Empty;
			
			SinkFilterManager sinkFilterMgr = new SinkFilterManager();
			XmlElement childElem = null;
			foreach(XmlNode childNode in sinkElem.ChildNodes)
			{
				if ( string.Compare( "parameter", childNode.Name, true) == 0 )
				{
					childElem = childNode as XmlElement;
					if ( childElem == null )
					{
						continue;
					}

					string attrName = childElem.GetAttribute( "name" );
					if ( string.Compare( attrName, "source", true ) == 0 )
					{		
						logSource = childElem.GetAttribute("value");			
					}
					else if ( string.Compare( attrName, "SinkName",true) == 0 )
					{		
						snkName = childElem.GetAttribute("value");
					}															
					else if ( string.Compare( attrName, "logname", true ) == 0 )
					{		
						logName = childElem.GetAttribute("value");										
					}					
					else
					{
						//Unknown Attribute
						Utility.WriteWarning(string.Format("Unknown parameter {0} found in EventLog sink configuration",attrName),null);						
					}
				}
				else if ( string.Compare( "SinkCategoryFilter" ,childNode.Name, true) == 0)
				{
					sinkFilterMgr.SinkCategoryFilter = new CategoryFilter(ParseCategoryFilter(childNode.InnerText));
				}
				else if ( string.Compare( "MessageFilters" ,childNode.Name, true) == 0)
				{
					//the sink's filters were defined in config
					bool isPermanent = true;
					ArrayList permFilterGroups = ParseFilterGroups(childNode.ChildNodes,isPermanent);
					sinkFilterMgr.ResetFilterGroups(permFilterGroups);
				}
				else
				{
					Utility.WriteWarning(string.Format("Unknown element {0} found in EventLog configuration",childNode.Name),null);
				}
			}
			
			if (snkName == string.Empty)
			{
				throw new System.ApplicationException(string.Format("A name must be specified for a {0} sink","EventLog"));
			}
			if (logSource == string.Empty)
			{
				throw new System.ApplicationException(string.Format("A valid event source must be specified for {0} sink","EventLog"));
			}
			LogSink sink = new EventLogSink(snkName,logSource,logName);

			//Now set the filters
			sink.FilterManager = sinkFilterMgr;

			return sink;
        }

		/// <summary>
		/// Splits on the configured separator, trims each token, compares it case-insensitively and
		/// ORs the matching Category bit into the result. For example, "Error, Warning" yields
		/// Error | Warning. Repeated names are harmless because of the OR. Unknown or empty tokens
		/// only warn, so a string of only unknown names returns 0.
		/// </summary>
		private uint ParseCategoryFilter( string categoryStr)
		{
			if ( categoryStr == null || categoryStr.Length == 0 )
			{
				throw new System.ApplicationException("Category filter cannot be null or empty");			
			}

			uint catFilter = 0;
			string[] cats = categoryStr.Split(LogConfigurationStrings.CatSeparator);

			foreach( string cat in cats)
			{
				if ( string.Compare(cat.Trim(), "FatalError",true) == 0)
				{
					catFilter |= (uint)Category.FatalError;
				}
				else if ( string.Compare(cat.Trim(), "Error",true) == 0)
				{
					catFilter |= (uint)Category.Error;
				}
				else if ( string.Compare(cat.Trim(), "Security",true) == 0)
				{
					catFilter |= (uint)Category.Security;
				}
				else if ( string.Compare(cat.Trim(), "Warning",true) == 0)
				{
					catFilter |= (uint)Category.Warning;
				}
				else if ( string.Compare(cat.Trim(), "Info",true) == 0)
				{
					catFilter |= (uint)Category.Info;
				}
				else if ( string.Compare(cat.Trim(), "TraceLow",true) == 0)
				{
					catFilter |= (uint)Category.TraceLow;
				}
				else if ( string.Compare(cat.Trim(), "TraceHigh",true) == 0)
				{
					catFilter |= (uint)Category.TraceHigh;
				}
                else if (string.Compare(cat.Trim(), "Audit", true) == 0)
                {
                    catFilter |= (uint)Category.Audit;
                }
				else
				{					
					Utility.WriteWarning(string.Format("Unknown category {0} found in category filter configuration",cat.Trim()),null);
				}
			}
			return catFilter;
		}

		/// <summary>
		/// Each FilterGroup element becomes one FilterGroup; other elements warn, and a null list
		/// returns an empty list. Within a group, PropertyFilter elements add up, a second
		/// GroupCategoryFilter throws, several EventCodeList elements merge into one
		/// EventCodeFilter, and the last SinkName wins.
		/// </summary>
		public ArrayList ParseFilterGroups( XmlNodeList filtGroupNodeList, bool isPermanent)
		{
            ArrayList filterGroups = new ArrayList();

            if ( filtGroupNodeList == null )
            {
                return filterGroups;
            }		
			
            string snkName					= string.Empty;
			EventCodeFilter	eventCodeFilter = null;
			CategoryFilter grpCatFilter	= null;
			ArrayList propFilters		= null;

			//Parse the filter group
			foreach( XmlNode filtGrpNode in filtGroupNodeList)
			{
				// Reset for every group so values from one group never carry into the next.
				snkName						= string.Empty;
				grpCatFilter				= null;
				eventCodeFilter				= null;
				propFilters					= new ArrayList();

				if ( string.Compare( "FilterGroup" , filtGrpNode.Name, true) == 0)
				{
					//Parse each element in the filter group
					foreach( XmlNode filtNode in filtGrpNode.ChildNodes)
					{
						if ( string.Compare( "PropertyFilter", filtNode.Name, true) == 0)
						{
							AddPropertyFilter(filtNode.ChildNodes, propFilters);
						}
						else if ( string.Compare( "GroupCategoryFilter", filtNode.Name, true) == 0)
						{
							if (grpCatFilter != null)
							{
								throw new ApplicationException("Only one group category filter element can be specfied in a filter group.");
							}
							grpCatFilter	= new CategoryFilter(ParseCategoryFilter(filtNode.InnerText));
						}
						else if ( string.Compare( "EventCodeList" , filtNode.Name, true) == 0)
						{
							if ( eventCodeFilter == null )
							{
								eventCodeFilter = new EventCodeFilter();
							}
							eventCodeFilter.AddEventCodes( ParseEventCodeList(filtNode.ChildNodes));
						}
						else if ( string.Compare( "SinkName" , filtNode.Name, true) == 0)
						{
							snkName = filtNode.InnerText;
						}
						else
						{
							//Unkown
							Utility.WriteWarning(string.Format("Unknown element {0} found in filter group configuration",filtNode.Name),null);
						}
					}

					// grpCatFilter and eventCodeFilter are still null when the group has no such
					// element, and are passed on as null.
					FilterGroup filtGrp = new FilterGroup(grpCatFilter,
						isPermanent);
					filtGrp.SetEventCodeFilter(eventCodeFilter);
					filtGrp.AddPropertyFilters(propFilters);
					filtGrp.SinkName = snkName;

					//Add the filter group	
					filterGroups.Add( filtGrp );
				}
				else
				{
					//Unkown
					Utility.WriteWarning(string.Format("Unknown element {0} found in MessageFilters configuration",filtGrpNode.Name),null);
				}
			}				

			return filterGroups;
		}

		/// <summary>
		/// The property name comes from the last "property" element, and each "value" element adds
		/// one PropertyValueCriteria. A value without valueToMatch passes null, which the criteria
		/// constructor accepts only with matchType WildCard and otherwise rejects with
		/// ArgumentNullException. matchType defaults to ExactMatch, and an unrecognised matchType
		/// throws ArgumentException.
		/// </summary>
		private void AddPropertyFilter(XmlNodeList propFiltNodeList, ArrayList propFilters)
		{
			if ( propFiltNodeList == null ) 
			{		
				return;
			}		

			string property			= null;
			ArrayList valueCriteria	= new ArrayList();
			foreach( XmlNode propFiltNode in propFiltNodeList)
			{
				if ( string.Compare( "property" , propFiltNode.Name, true) == 0)
				{
					//The property name
					property = propFiltNode.InnerText;
				}
				else if ( string.Compare( "value" , propFiltNode.Name, true) == 0)
				{
					//The value to Match
					XmlElement valElem				= propFiltNode as XmlElement;
					if ( valElem != null )
					{
						string valToMatch			= null;						
						if (valElem.HasAttribute("valueToMatch") )
						{
							valToMatch 				= valElem.GetAttribute("valueToMatch");
						}
						string matchType			= PropertyValueCriteria.MatchType.ExactMatch.ToString();						
						if ( valElem.HasAttribute("matchType") )
						{
							matchType 				= valElem.GetAttribute("matchType");
						}
						
						PropertyValueCriteria valCrit = new PropertyValueCriteria(valToMatch, matchType);
						valueCriteria.Add(valCrit);
					}				
				}
				else
				{
					//Unkown
					Utility.WriteWarning(string.Format("Unknown element {0} found in property filter configuration",propFiltNode.Name),null);
				}
			}
			
			//don't add an empty propfilter
			if ( ( property != null ) || ( valueCriteria.Count > 0 ) ) 
			{
				// Values without a property element reach here with a null name, and the
				// PropertyFilter constructor throws. A property with no values passes an empty,
				// non-null list, so PropertyFilter keeps it and its IsMatch returns true for every
				// event.
				propFilters.Add( new PropertyFilter(property,valueCriteria));  
			}
		}

		/// <summary>
		/// Collects the inner text of each eventcode element without checking it.
		/// EventCodeFilter.AddEventCode later throws if a code is empty or does not end in ".*",
		/// trims the suffix characters and matches what is left as a prefix.
		/// </summary>
		private ArrayList ParseEventCodeList( XmlNodeList eventCodeNodeList )
		{
			ArrayList evtCodes = new ArrayList();
			foreach( XmlNode eventCodeNode in eventCodeNodeList)
			{
				if ( string.Compare( "eventcode" , eventCodeNode.Name, true) == 0)
				{
					evtCodes.Add( eventCodeNode.InnerText);
				}
				else
				{
					//Unkown
					Utility.WriteWarning(string.Format("Unknown element {0} found in EventCodeList configuration",eventCodeNode.Name),null);
				}
			}
			return evtCodes;
		}

		/// <summary>
		/// Expects exactly three colon-separated integers. For example, "23:30:00" gives 23 hours
		/// 30 minutes. "7:5:3" is accepted as 07:05:03 because int.Parse needs no leading zeros.
		/// "24:00:00" throws, and a missing attribute yields an empty string that splits into one
		/// part and throws.
		/// </summary>
		private TimeSpan ParseTime(string timeStr)
		{
			char[] separator = { ':' };
			string[] timeElems = timeStr.Split(separator);
			if (timeElems.Length != 3)
			{
				throw new System.ApplicationException("Time must be specified in the 24 hour format hh:mm:ss");
			}

			int hours = int.Parse(timeElems[0]);
			if ( hours < 0 || hours >= 24)
			{
				throw new System.ApplicationException("Time must be specified in the 24 hour format hh:mm:ss.Hours are numbered from 0 to 24.");
			}

			int minutes = int.Parse(timeElems[1]);
			if ( minutes < 0 || minutes >= 60)
			{
				throw new System.ApplicationException("Time must be specified in the 24 hour format hh:mm:ss.Minutes are numbered from 0 to 59.");
			}

			int seconds = int.Parse(timeElems[2]);
			if ( seconds < 0 || seconds >= 60)
			{
				throw new System.ApplicationException("Time must be specified in the 24 hour format hh:mm:ss.Seconds are numbered from 0 to 59.");
			}

			return new TimeSpan(hours,minutes,seconds);
		}

		/// <summary>
		/// Each placeholder is replaced at every place it occurs. The random value is drawn once,
		/// so repeated $RANDOM$ markers all receive the same number.
		/// </summary>
		private string ProcessFilePathVars( string filePath)
		{
			string finalFilePath = string.Copy(filePath);
			//INSTANCEDATE
			if (finalFilePath.IndexOf(FilePathDateVarStr) != -1 )
			{            
				finalFilePath = finalFilePath.Replace(FilePathDateVarStr, DateTime.Now.ToString(FilePathDateFormat,
					System.Globalization.DateTimeFormatInfo.InvariantInfo));
			}
			//INTANCETIME
			if (finalFilePath.IndexOf(FilePathTimeVarStr) != -1 )
			{
				string dateStr = DateTime.Now.ToString(FilePathTimeFormat, 
					System.Globalization.DateTimeFormatInfo.InvariantInfo);
				finalFilePath = finalFilePath.Replace(FilePathTimeVarStr, dateStr);
			}
			//RANDOM
			if (finalFilePath.IndexOf(FilePathRandomVarStr) != -1 )
			{
				// The generator is seeded from the truncated tick count, and Next(1000) gives 0 to
				// 999 without zero padding, so 7 becomes "7".
				int val = new System.Random((int)DateTime.Now.Ticks).Next(1000);
				finalFilePath = finalFilePath.Replace(FilePathRandomVarStr,System.Convert.ToString(val));
			}
			return finalFilePath;
		}
		
	}
}
