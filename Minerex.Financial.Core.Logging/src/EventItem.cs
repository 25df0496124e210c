/*
 * Defines the items that make up a logging context chain and writes them to a sink distributor. An
 * EventItem takes a global sequence number, pushes it onto its context, then walks that context
 * back to the nearest earlier event to gather properties and take on previous and transaction ids.
 * To persist, it picks sinks by event code from the configuration and filters them on its own
 * properties, then on those of earlier events. It writes earlier events first, so a sink gets the
 * chain in order and each event at most once. Completing records an end time, which is either
 * written at once under a lock on the distributor or queued with the logger. Session and
 * transaction events write a single header message, and the int and double property items write
 * one named value.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Runtime.Serialization;
using System.Threading;
using Minerex.Financial.Core.Logging.Common;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// An event within a context chain, with its own folded properties, its end time, and a record
	/// of the sinks it has already been written to.
	/// </summary>
	[Serializable]
	internal class EventItem : ContextItem, ISerializable
	{

		#region Constructor
		
		internal EventItem(ContextItem context, Enum eventCode, Category category)
			: base()
		{			
			// Gives each event in the process a distinct number even when events are made on
			// several threads; because the counter starts at 0, the first event gets 1.
			_seqNum = Interlocked.Increment(ref GlobalSeqNum);

			// The sequence number goes onto the context as a property item, so it is written and
			// folded like any other property; this must come before LinkEventAndFoldProperties,
			// which walks this.context.
			this.context = ContextBuilder.Add(context, InternalProperty.SequenceNumber, SeqNum) as
				ContextItem;

			this.category = category;
			this.eventCode = eventCode;

			processId = ProcessEventItem.Singleton.GetProcessMessageId();

			LinkEventAndFoldProperties();
		}

		// for deserialization
		private EventItem(SerializationInfo info, StreamingContext context)
			: this(info.GetString("LogLinkInfo"))
		{
		}

		/// <summary>
		/// Reads back what EncodeLogLinkInfo writes. Such an event stands for one written elsewhere:
		/// events logged on it take its ids, but it is never written itself.
		/// </summary>
		internal EventItem(string linkInfo)
		{
			// Expects the two '|'-separated parts that EncodeLogLinkInfo writes; a string with no
			// separator throws IndexOutOfRangeException, and a part that is not a Guid throws
			// FormatException; context stays null.
			string[] ids = linkInfo.Split(LinkInfoSeparator);
			transactionId = new Guid(ids[0]);
			msgId = new Guid(ids[1]);
		}

		/// <summary>
		/// Walks the context chain from the newest item: each property goes into the properties used
		/// for filtering (the newest SessionIdentifier also gives the session id), and the first event
		/// met is the one this event follows, giving the previous and transaction ids.
		/// </summary>
		private void LinkEventAndFoldProperties()
		{
			ContextItem item = context;
			while (item is PropertyContextItem)
			{
				PropertyContextItem property = (PropertyContextItem)item;
				string value = property.GetValueAsString();
				// Properties are taken newest first, so the values nearest this event are added
				// first.
				properties.Add(property.PropertyName, value);
				// Only the newest SessionIdentifier sets sessionId, because the Empty check skips
				// any older ones; a value that is not a Guid throws FormatException.
				if (sessionId == Guid.Empty && property.PropertyName == SessionIdProperty)
					sessionId = new Guid(value);
				item = property.Previous;
			}

			// The walk stops at the first item that is not a property; when that item is not an
			// EventItem (for example null), the ids stay empty, and TransactionId later falls back
			// to this event's own Id.
			EventItem previousEvent = item as EventItem;
			if (previousEvent != null)
			{
				// A decoded link has no context of its own: it gives its ids but is not written.
				if (previousEvent.context != null)
					previous = previousEvent;
				// Reading Id on the earlier event fixes its id now if it had none, so both events
				// agree on it.
				previousId = previousEvent.Id;
				// The earlier event's TransactionId falls back to its own Id, so every event in a
				// chain shares the root event's transaction id.
				transactionId = previousEvent.TransactionId;
			}
		}
		#endregion

		#region Readonly variables

        /// <summary>
        /// The string name of the session property, compared against property names while the
        /// context is folded.
        /// </summary>
        protected readonly string SessionIdProperty = 
			Utility.ConvertToString(CoreProperty.SessionIdentifier);			

		/// <summary>
		/// Separates the transaction id from the message id in link strings.
		/// </summary>
		protected const char LinkInfoSeparator = '|';

		#endregion

		#region Member variables

		private int _seqNum;
		protected ContextItem context = null;
		protected EventItem previous = null;
		
		protected Category category;
		protected long eventDisplayId;
		
		protected Enum eventCode;
		protected string eventCodeStr = string.Empty;				
		
		protected string processId = string.Empty;				

		protected Guid sessionId = Guid.Empty;
		protected Guid msgId = Guid.Empty;
		protected string displayId = string.Empty;
		protected Guid transactionId = Guid.Empty;
		protected Guid previousId = Guid.Empty;
		
		/// <summary>
		/// The start time is taken when the item is created; an end time of MinValue means Complete
		/// has not yet run.
		/// </summary>
		private DateTime _gmtStart = DateTime.UtcNow;
		private DateTime _gmtEnd = DateTime.MinValue;

		protected MultiListDictionary properties = new MultiListDictionary();

		/// <summary>
		/// Shared by all events in the process and changed only through Interlocked in the
		/// constructor.
		/// </summary>
		protected static int GlobalSeqNum = 0;

		/// <summary>
		/// Set once GetFilteredSinks has filled filteredSinks; later calls return the cached list.
		/// </summary>
		protected bool filteringDone = false;

		protected ArrayList filteredSinks = new ArrayList();

		/// <summary>
		/// Maps sink names to sinks that already hold this event, so Persist skips them and
		/// PersistEndTime sends the end time only to them.
		/// </summary>
		protected Hashtable persistedSinks = new Hashtable();

		/// <summary>
		/// Configuration and logger are read from the LogApi singleton when the item is created.
		/// </summary>
		protected LogConfigSettings configSettings = LogApi.Singleton().ConfigSettings;

		protected ILoggerApi logger = LogApi.Singleton().LoggerApi;

		#endregion

		#region Accessor Methods		
		
		internal int SeqNum { get { return _seqNum; } }
		internal bool Completed { get { return (_gmtEnd != DateTime.MinValue); } }

		/// <summary>
		/// Made on first read and kept afterwards, so encoding, linking and persisting all see the
		/// same id.
		/// </summary>
		internal Guid Id
		{
			get 
			{
				if (msgId == Guid.Empty) 
				{
					msgId = Guid.NewGuid();
				}
				return msgId;
			}
		}

		/// <summary>
		/// Built once from the host name cut at its first dot, the sequence number and the start
		/// time in "s" format; for example, host "node7.lan" with sequence 42 gives "node7|42|"
		/// followed by a time such as yyyy-MM-ddTHH:mm:ss.
		/// </summary>
		internal string DisplayId
		{
			get 
			{
                if (displayId == string.Empty)
                {
                    string hostName = ProcessEventItem.Singleton.HostName;
                    
                    int index = hostName.IndexOf('.');
                    if (index != -1)
                    {
                        hostName = hostName.Substring(0, index);
                    }
                    displayId = string.Format("{0}|{1}|{2}", hostName, SeqNum, _gmtStart.ToString("s", DateTimeFormatInfo.InvariantInfo));
                }
				return displayId;
			}
		}

		/// <summary>
		/// An empty transaction id marks a root event, which then uses its own Id as the
		/// transaction id.
		/// </summary>
		internal Guid TransactionId
		{
			get 
			{
				if (transactionId == Guid.Empty) 
				{
					transactionId = Id;
				}
				return transactionId;
			}
		}

		internal Category CategoryValue { get { return category; } }
		internal MultiListDictionary Properties { get { return properties; } }

		/// <summary>
		/// Gives an empty string for null, and otherwise "transactionId|id" in 32-digit "N" form;
		/// reading both ids here fixes them if they were not yet set.
		/// </summary>
		internal static string EncodeLogLinkInfo(EventItem evtItem)
		{
			if (evtItem == null)
			{
				return string.Empty;
			}

			System.Text.StringBuilder strbuilder = new System.Text.StringBuilder();
			
			strbuilder.Append(evtItem.TransactionId.ToString("N")).Append(LinkInfoSeparator);
			strbuilder.Append(evtItem.Id.ToString("N"));

			return strbuilder.ToString();
		}

		internal static EventItem DecodeLogLinkInfo(string linkInfo)
		{
			return new EventItem(linkInfo);
		}

		internal EventItem PreviousEventItem
		{
			get 
			{
				return previous;
			}
		}

		internal Guid PreviousEventID
		{
			get 
			{
				return previousId;
			}
		}

		internal string EventCodeString
		{
			get 
			{
				if (eventCodeStr == string.Empty)
				{
					eventCodeStr = Utility.ConvertToString(eventCode);
				}
				return eventCodeStr;
			}
		}

		#endregion
		
		/// <summary>
		/// Records the end time; in synchronous mode the end-time message is written at once while
		/// the distributor is locked, and otherwise the event goes to the logger's queue of
		/// completed events.
		/// </summary>
		internal override void Complete()
		{
            _gmtEnd = DateTime.UtcNow;
					
			if (configSettings.SynchronousLogging)
			{		
				SinkDistributor distClass = LogApi.Singleton().LogSinkDistributor as SinkDistributor;			
				
				if (distClass != null)
				{
					lock(distClass)
					{
						PersistEndTime(distClass);				
					}
				}
			}
			else
			{		
				logger.QueueCompletedEvent(this);
			}
		}

		/// <summary>
		/// Writes this event only to sinks in sinkList that are not yet in persistedSinks; when
		/// none are left it returns without writing anything or visiting earlier events.
		/// </summary>
		internal void Persist(ILogSinkDistributor sink, ICollection sinkList)
		{
			ArrayList sinkDistList = new ArrayList();
			
			foreach(ILogSink sinkObj in sinkList)
			{
				if (!persistedSinks.ContainsKey(sinkObj.SinkName))
				{
					persistedSinks.Add(sinkObj.SinkName, sinkObj);
					sinkDistList.Add(sinkObj);
				}
			}

			if (sinkDistList.Count <= 0)
			{
				return;
			}
			
			if (previous != null)			
			{
				// Earlier events are written first to the same new sinks, so each sink receives
				// the chain oldest first, and persistedSinks stops any event from being written
				// twice.
				previous.Persist(sink, sinkDistList);
			}			

			// && binds before ||, so a transaction record is written when this event starts a
			// chain (no previous item and no previous id), or whenever a session id was found; a
			// decoded link sets only previousId, so an event following it writes no record without
			// a session id.
			if (previous == null && previousId == Guid.Empty || sessionId != Guid.Empty)
			{
				TransactionEvent transEvt = new TransactionEvent(); 
				transEvt.TransactionId = TransactionId;
				transEvt.SessionId = sessionId;
				transEvt.Persist(sink);
			}
		
			// Set after the earlier events and the transaction event have written, because they
			// set their own lists on the same distributor.
			sink.SinkDistributionList = sinkDistList;
			
			// A root event uses the overload that has no previous id.
			if (previousId == Guid.Empty) 
			{
				sink.StartEventMessage(this.Id, eventCode, EventCodeString, category, 
					_gmtStart, TransactionId, processId);				
			} 
			else 
			{
                sink.StartEventMessage(this.Id, eventCode, EventCodeString, category,
						_gmtStart, TransactionId, processId, previousId);
			}	
			
			// A decoded link item has no context, so there are no properties to write for it.
			context?.PersistProperties(sink);
			
			// The end time goes into the start message only when Complete has already run;
			// otherwise Complete sends it later as a separate end-time message.
			if (this.Completed)
			{
				sink.SetEndTime(_gmtEnd);
			}
			sink.EndMessage();		
		}

		internal override void Persist(ILogSinkDistributor sink)
		{
			Persist(sink, GetFilteredSinks());
		}

		internal override void PersistEndTime(ILogSinkDistributor sink)
		{
			// Only sinks that already hold the start message receive the end time; if none do, the
			// list is empty.
			sink.SinkDistributionList = persistedSinks.Values;

			sink.StartEndTimeMessage(eventCode, EventCodeString, Id);
			sink.SetEndTime(_gmtEnd);
			sink.EndMessage();
		}

		#region Private Helper Methods
		/// <summary>
		/// First matches each sink against this event's properties, then tries the sinks still
		/// unmatched against the properties of each earlier event in turn, stopping when all sinks
		/// match or the chain ends; for example, with sinks A, B and C, where A matches this event
		/// and B matches the previous one, the result is A and B.
		/// </summary>
		internal override ICollection GetFilteredSinks()
		{
			if (!filteringDone)
			{
				ArrayList sinkDistributionList = GetSinkDistributionList();

				// Cleared before filling, although filteringDone keeps this block to a single run.
				filteredSinks.Clear();

				ArrayList unFilteredSinkList = new ArrayList();

				foreach(LogSink sink in sinkDistributionList)
				{
					if (sink == null)
					{
						continue;
					}

					if (sink.FilterManager.IsMatch(EventCodeString, 
						CategoryValue, 
						Properties))
					{						
						filteredSinks.Add(sink);
					} 
					else 
					{
						unFilteredSinkList.Add(sink);
					}
				}

                // Each pass keeps only the sinks that are still unmatched, so a sink is added at
                // most once.
                for (EventItem evtItem = previous; evtItem != null && unFilteredSinkList.Count > 0; evtItem = evtItem.PreviousEventItem)
                {
                    sinkDistributionList = unFilteredSinkList;
                    unFilteredSinkList = new ArrayList();

                    foreach (LogSink sink in sinkDistributionList)
                    {
                        if (sink == null)
                        {
                            continue;
                        }
                        if (sink.FilterManager.IsMatch(EventCodeString,
                                CategoryValue,
                                evtItem.Properties))
                        {
                            filteredSinks.Add(sink);
                        }
                        else
                        {
                            unFilteredSinkList.Add(sink);
                        }
                    }
                }
				filteringDone = true;			
			}			

			return filteredSinks;
		}
		
		/// <summary>
		/// A distribution map entry for this event code takes the place of the full set of
		/// configured sinks; the result is always a new list that the caller may change.
		/// </summary>
		internal ArrayList GetSinkDistributionList()
		{
			ArrayList distributionList = new ArrayList();

			if ((configSettings.DistributionMap.Count > 0) && 
				(configSettings.DistributionMap.ContainsKey(EventCodeString)))
			{
				distributionList.AddRange(configSettings.DistributionMap[EventCodeString] as ArrayList);
			}
			else			
			{
				distributionList.AddRange(configSettings.ConfiguredSinks.Values);
			}
			
			return distributionList;			
		}

		#endregion

		/// <summary>
		/// Only the link string is serialized, so the deserialized item holds just the transaction
		/// and message ids.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{		
			string linkInfo = logger.EncodeLogLinkInfo(this);					
			info.AddValue(LogLinkSerializationStr, linkInfo);
		}
	}

	/// <summary>
	/// A session header message: its ToString text, the process id and the start time, followed by
	/// any extra properties.
	/// </summary>
	public class SessionEvent : ContextItem, ILogEvent
	{	
		public Guid SessionId 
		{ 
			get 
			{
				return _sessionId;
			}
			set 
			{
				_sessionId = value;
			} 
		}

		public string UserId 
		{ 
			get  
			{
				return _userId;
			}
			set 
			{
				_userId = value;
			} 
		}

		public string SubId	
		{ 
			get 
			{
				return _subId;
			}
			set 
			{
				_subId = value;
			} 
		}		

		public string Description
		{ 
			get 
			{
				return _description;
			}
			set 
			{
				_description = value;
			} 
		}		

		public string ClientIPAddress 
		{ 
			get 
			{
				return _clientIPAddress;
			}
			set 
			{
				_clientIPAddress = value;
			} 
		}

		public Hashtable Properties 
		{ 
			get 
			{
				return _properties;
			}
			set 
			{
				_properties = value;
			} 
		}

		private Guid _sessionId = Guid.Empty;
		private string _userId = null;
		private string _subId = null;
		private string _description = null;
		private string _clientIPAddress = null;
		private Hashtable _properties = null;
		private DateTime _gmtStart = DateTime.MinValue;

		public SessionEvent() : base()
		{
			_gmtStart = DateTime.UtcNow;
		}

		#region Private Methods
		internal override void Persist(ILogSinkDistributor sink)
		{
			sink.SinkDistributionList = GetFilteredSinks();

			sink.StartMessage(this, ProcessEventItem.Singleton.GetProcessMessageId(), _gmtStart);	

			if (Properties != null)
			{
				LogConfigSettings configSettings = LogApi.Singleton().ConfigSettings;			
				IContextBuilderApi contextObj = LogApi.Singleton().ContextApi;

				ILogContext propertyContext = null;

				foreach(object key in Properties.Keys)
				{
					// The properties are chained into a temporary context so they are written like
					// any other context properties; a null value throws here.
					propertyContext = contextObj.Add(propertyContext, key.ToString(), Properties[key].ToString());
				}

				// When Properties is empty the chain stays null and nothing is written.
				ContextItem item = propertyContext as ContextItem;
				if (item != null)
				{
					item.PersistProperties(sink);
				}
			}
            
			sink.EndMessage();			
		}
		#endregion

		public override string ToString()
		{
			System.Text.StringBuilder strBldr = new System.Text.StringBuilder();

			strBldr.Append("TF Session Created: ");
			strBldr.Append("UserId = ").Append(UserId);
			strBldr.Append(" SubId = ").Append(SubId);
			strBldr.Append(" SessionId = ").Append(SessionId.ToString());
			strBldr.Append(" Desc = ").Append(Description);
			strBldr.Append(" Client IP = ").Append(ClientIPAddress);
			
			return strBldr.ToString();
		}
	}

	/// <summary>
	/// A header message that holds only the transaction and session ids, written when an event
	/// starts a chain or carries a session.
	/// </summary>
	internal class TransactionEvent : ContextItem, ILogEvent
	{
		public Guid SessionId 
		{ 
			get 
			{
				return _sessionId;
			} 
			set 
			{
				_sessionId = value;				
			} 
		}

		public Guid TransactionId 
		{
			get 
			{
				return _transactionId;
			} 
			set 
			{
				_transactionId = value;				
			} 
		}

		private Guid _sessionId = Guid.Empty;
		private Guid _transactionId = Guid.Empty;
		private DateTime _gmtStart = DateTime.MinValue;

		public TransactionEvent() : base()
		{
			_gmtStart = DateTime.UtcNow;
		}

		#region Private Methods
		internal override void Persist(ILogSinkDistributor sink)
		{			
			sink.SinkDistributionList = GetFilteredSinks();
            
			sink.StartMessage(this, ProcessEventItem.Singleton.GetProcessMessageId(), _gmtStart);	

			sink.EndMessage();			
		}
		#endregion

		public override string ToString()
		{
			System.Text.StringBuilder strBldr = new System.Text.StringBuilder();

			strBldr.Append("TDLS Transaction: ");
			strBldr.Append("TransactionId = ").Append(TransactionId.ToString());
			strBldr.Append(" SessionId = ").Append(SessionId.ToString());			
			
			return strBldr.ToString();
		}
	}

	/// <summary>
	/// A property item holding an int, which is written to the sink with its property sequence
	/// number.
	/// </summary>
	[Serializable]
	internal class IntPropertyItem : PropertyContextItem, ISerializable
	{
		#region Constructor
		internal IntPropertyItem(ContextItem previous, Enum property, int propertyValue)
			: base(previous, property)
		{
			_propertyValue = propertyValue;
		}

		internal IntPropertyItem(ContextItem previous, string property, int propertyValue)
			: base(previous, property)
		{
			_propertyValue = propertyValue;
		}
		#endregion

		#region Member Variables
		int _propertyValue;
		#endregion

		#region Methods
		internal override void Persist(ILogSinkDistributor sink)
		{
			sink.Add(PropertyName, _propertyValue, PropertySeqNum);
		}

		internal override string GetValueAsString()
		{
			// The string form is what LinkEventAndFoldProperties adds to an event's filter
			// properties.
			return System.Convert.ToString(_propertyValue);
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper(info, context);
		}
		#endregion
	}


	/// <summary>
	/// A property item holding a double, written and folded in the same way as the int item.
	/// </summary>
	[Serializable]
	internal sealed class DoublePropertyItem : PropertyContextItem, ISerializable
	{
		#region Constructor

		internal DoublePropertyItem(ContextItem previous, Enum property, double propertyValue)
			: base(previous, property)
		{
			_propertyValue = propertyValue;
		}

		internal DoublePropertyItem(ContextItem previous, string property, double propertyValue)
			: base(previous, property)
		{
			_propertyValue = propertyValue;
		}
		#endregion

		#region Member Variables
		double _propertyValue;
		#endregion

		#region Methods
		internal override void Persist(ILogSinkDistributor sink)
		{
			sink.Add(PropertyName, _propertyValue, PropertySeqNum);
		}

		internal override string GetValueAsString()
		{
			// Convert.ToString uses the current culture, so 1.5 may become "1,5" here, while the
			// event log sink writes the invariant "1.5".
			return System.Convert.ToString(_propertyValue);
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper(info, context);
		}
		#endregion
	}
}
