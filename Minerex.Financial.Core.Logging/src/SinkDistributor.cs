/*
 * Fans each sink call out to every sink in SinkDistributionList. In asynchronous mode it also runs
 * a background thread that drains the LogApi queue and persists each context through this
 * distributor. The thread and Dispose meet on the queue object: the thread waits on it, and
 * Dispose clears running, pulses it and joins with a timeout. Filter updates arrive as XML strings
 * and are parsed into filter groups. Each group goes to one named sink or to every configured
 * sink, and each string is applied once until a removal message clears the record.
 */
using System;
using System.Collections;
using System.Threading;
using System.Xml;
using Minerex.Financial.Core.Logging.Common;

namespace Minerex.Financial.Core.Logging
{	
	internal sealed class SinkDistributor : ILogSinkDistributor
	{
		// filteredSinks is a local copy of list of sinks to which log messages are distributed to.
		private ICollection filteredSinks = null;
		/// <summary>
		/// Created only in asynchronous mode and null otherwise; Dispose joins it only in that
		/// mode.
		/// </summary>
		private Thread dThread = null;
		private bool running = true;
		private bool synchronousLogging = true;
		private LogConfigurationHandler config = new LogConfigurationHandler();
		/// <summary>
		/// Keys are the raw filter strings already applied; the values are unused empty strings, so
		/// the table acts as a set.
		/// </summary>
		private Hashtable dynamicFilters = new Hashtable();
		
		/// <summary>
		/// With synchronousLogging false, the writer thread starts at once; as a background thread
		/// it does not keep the process alive.
		/// </summary>
		internal SinkDistributor(bool synchronousLogging)
		{
			this.synchronousLogging = synchronousLogging;
			if (!synchronousLogging)
			{
				dThread = new Thread(new ThreadStart(DistributorMain));
				dThread.IsBackground = true;
				dThread.Name = "Logging interface writer thread";
				dThread.Start();
			}
		}

		internal void DistributorMain()
		{
			LogApi logApi = LogApi.Singleton();
			ILogQueue queue = logApi.Queue;

			ContextItem context = null;
			// After Dispose clears running, the thread still drains what is queued before it ends.
			while (running || queue.EventCount > 0 || queue.CompletedEventCount > 0)
			{
				// Waits only while running and both queues are empty, so a stop pulsed before the
				// wait is not missed. Producers must pulse the queue object under the same lock,
				// or the thread sleeps until the next pulse.
				lock(queue)
				{
					if (running && queue.EventCount == 0 && queue.CompletedEventCount == 0)
						Monitor.Wait(queue);
				}
				// Persisting under this lock keeps filter updates, which take the same lock, from
				// changing sink filters mid-batch. In each pass, all pending new events are
				// persisted before any pending end times.
				lock (this)
				{
					while ((context = queue.DequeueEvent()) != null)
					{
						// Persist is given this distributor, whose sink methods forward each call
						// to every sink in filteredSinks.
						context.Persist(this);
					}

					while ((context = queue.DequeueCompletedEvent()) != null)
					{
						context.PersistEndTime(this);
					}
				}	
			}
		}

		internal void DistributeFilterUpdate(string xmlMessageFilter)
		{
			if (xmlMessageFilter == null || xmlMessageFilter.Length == 0)
				return;

			// This literal is a control message rather than XML: it clears the applied-string
			// record and every sink's dynamic filter groups.
			if (xmlMessageFilter == "RemoveAllFilterMsg")
			{
				RemoveAllFilterUpdates();
				return;
			}

			// The match is by exact string, so the same filter written with different whitespace
			// counts as new and is applied again.
			if (dynamicFilters.ContainsKey(xmlMessageFilter)) //already processed
				return;
			else
				dynamicFilters.Add(xmlMessageFilter , String.Empty);

			XmlDocument xml =new XmlDocument();
			// With no resolver, LoadXml does not fetch external DTDs or entities.
			xml.XmlResolver = null;
			xml.LoadXml(xmlMessageFilter);
			XmlNodeList filterGroupsNodes = xml.GetElementsByTagName("FilterGroup");
			bool inGlobalFilterGroups = false;
			ArrayList fgs = config.SinkSectionHandler.ParseFilterGroups(filterGroupsNodes , inGlobalFilterGroups);

			foreach (FilterGroup fg in fgs)
			{
				// A group with an empty SinkName goes to every configured sink. A named group goes
				// to that sink only, and an unknown name throws.
				if (fg.SinkName == String.Empty)
				{
					AddFilterGroupToAllSinks(fg);
				}
				else
				{
					AddFilterGroupToOneSink(fg);
				}
			}
		}

		/// <summary>
		/// Throws ApplicationException when no sinks are configured and skips null entries. The
		/// lock is taken once per sink, so the writer thread can persist between two sinks'
		/// updates.
		/// </summary>
		private void AddFilterGroupToAllSinks(FilterGroup fg)
		{
			LogConfigSettings cs = LogApi.Singleton().ConfigSettings;
			if (cs.ConfiguredSinks == null) 
			{
				throw new ApplicationException("No configured sinks when trying to add filter group");
			}

			foreach(LogSink sink in cs.ConfiguredSinks.Values)
			{
				if (sink != null)
				{
					lock(this)
					{
						sink.FilterManager.AddFilterGroup(fg);
					}
				}
			}
		}
		
		/// <summary>
		/// The empty-name check keeps a direct call from adding a nameless group. A null lookup, or
		/// an entry that is not a LogSink, raises ApplicationException naming the sink.
		/// </summary>
		private void AddFilterGroupToOneSink(FilterGroup fg)
		{
			LogConfigSettings cs = LogApi.Singleton().ConfigSettings;
			if (cs.ConfiguredSinks == null) 
			{
				throw new ApplicationException("No configured sinks when trying to add filter group");
			}

			if ( fg.SinkName == String.Empty)
			{
				throw new ApplicationException("sink name is empty when trying to add filter group");
			}

			LogSink sink = cs.ConfiguredSinks[fg.SinkName] as LogSink;
			if (sink == null)
			{
				throw new ApplicationException("Unable to find sink name:" + fg.SinkName);
			}

			lock(this)
			{
				sink.FilterManager.AddFilterGroup(fg);
			}
		}

		private void RemoveAllFilterUpdates()
		{
			// Clearing the record lets filter strings that were applied earlier be applied again
			// later.
			dynamicFilters.Clear();

			LogConfigSettings cs = LogApi.Singleton().ConfigSettings;
			if (cs.ConfiguredSinks == null) 
			{
				throw new ApplicationException("No configured sinks when trying to add filter group");
			}
			
			foreach(LogSink sink in cs.ConfiguredSinks.Values)
			{
				if (sink != null)
				{
					lock(this)
					{
						sink.FilterManager.RemoveAllFilterUpdates();
					}
				}
			}
		}

		//ILogSinkDistributor's method
		public ICollection SinkDistributionList { 	
			get { return filteredSinks; } 
			// The setter stores the given collection reference as it is. A null list makes every
			// forwarding method below return without effect.
			set { filteredSinks = value; }
		}
		
		//ILogSink
		public string SinkName { get {return "Sink Distributor";} }

		//ILogSink's methods
		public void StartEventMessage(Guid msgId, Enum eventCode, string eventCodeStr,
										Category category, DateTime startTime, 
										Guid tranId, string procId)
		{
			// Every forwarding method follows this pattern: with no list nothing is sent, and
			// otherwise each sink receives the call in the list's enumeration order.
			if (filteredSinks == null) 
				return;

			foreach (ILogSink filterSink in filteredSinks)
			{
				filterSink.StartEventMessage(msgId, eventCode, eventCodeStr , category, startTime, tranId, procId);
			}
		}

		public void StartEventMessage(Guid msgId, Enum eventCode, string eventCodeStr, 
								Category category, DateTime startTime, 
								Guid tranId, string procId, Guid previousId)
		{
			if (filteredSinks == null) 
				return;
			
			foreach (ILogSink filterSink in filteredSinks)
			{
				filterSink.StartEventMessage(msgId, eventCode, eventCodeStr , category, startTime, 
											tranId, procId, previousId);
			}
		}
		
		public void StartEndTimeMessage(Enum eventCode, string eventCodeStr, Guid id)
		{
			if (filteredSinks == null) 
				return;
			
			foreach (ILogSink filterSink in filteredSinks)
			{
				filterSink.StartEndTimeMessage(eventCode, eventCodeStr, id);
			}
		}
		
		public void StartProcessMessage(string id, DateTime startTime)
		{
			if (filteredSinks == null) 
				return;
			
			foreach (ILogSink filterSink in filteredSinks)
			{
				filterSink.StartProcessMessage(id, startTime);
			}
		}
		
		public void StartGapMessage(Guid msgId, int gapCount, DateTime gapTime, string procId)
		{
			if (filteredSinks == null) 
				return;
			
			foreach (ILogSink filterSink in filteredSinks)
			{
				filterSink.StartGapMessage(msgId, gapCount, gapTime, procId);
			}
		}
		
		public void StartMessage(ILogEvent eventObj, string procId, DateTime startTime)
		{
			if (filteredSinks == null) 
				return;
			
			foreach (ILogSink filterSink in filteredSinks)
			{
				filterSink.StartMessage(eventObj, procId, startTime);
			}
		}
		
		public void SetEndTime(DateTime endTime)
		{
			if (filteredSinks == null) 
				return;
			
			foreach (ILogSink filterSink in filteredSinks)
			{
				filterSink.SetEndTime(endTime);
			}
		}
		
		public void Add(string propertyName, Enum propertyValue , int seqNum)
		{
			if (filteredSinks == null) 
				return;
			
			foreach (ILogSink filterSink in filteredSinks)
			{
				filterSink.Add(propertyName, propertyValue, seqNum);
			}
		}
		
		public void Add(string propertyName, string propertyValue , int seqNum)
		{
			if (filteredSinks == null) 
				return;
			
			foreach (ILogSink filterSink in filteredSinks)
			{
				filterSink.Add(propertyName, propertyValue, seqNum);
			}
		}

		public void Add(string propertyName, int propertyValue , int seqNum)
		{
			if (filteredSinks == null) 
				return;
			
			foreach (ILogSink filterSink in filteredSinks)
			{
				filterSink.Add(propertyName, propertyValue, seqNum);
			}
		}

		public void Add(string propertyName, double propertyValue , int seqNum)
		{
			if (filteredSinks == null) 
				return;
			
			foreach (ILogSink filterSink in filteredSinks)
			{
				filterSink.Add(propertyName, propertyValue, seqNum);
			}
		}
	
		public void EndMessage()
		{
			if (filteredSinks == null) 
				return;
			
			foreach (ILogSink filterSink in filteredSinks)
			{
				filterSink.EndMessage();
			}
		}
		
		public void Flush()
		{
			// Flush reaches all configured sinks, including any not in the filtered distribution
			// list, and does nothing when none are configured.
			LogConfigSettings cs = LogApi.Singleton().ConfigSettings;
			if (cs.ConfiguredSinks == null) 
				return;

			foreach (ILogSink filterSink in cs.ConfiguredSinks.Values)
			{
				filterSink.Flush();
			}
		}

		public void Dispose()
		{
			LogApi logApi = LogApi.Singleton();

			if (!synchronousLogging)
			{
				// Running is cleared before the pulse so that the woken thread sees the stop,
				// drains both queues and then leaves its loop.
				running = false;
				ILogQueue queue = logApi.Queue;
				lock(queue)
				{
					Monitor.Pulse(queue);
				}
				// Join returns after at most AsyncModeTermTimeout whether or not the thread has
				// ended, and disposal of the sinks continues either way.
				dThread.Join(logApi.ConfigSettings.AsyncModeTermTimeout);
			}

			// flush and dispose all configured sinks
			if (logApi.ConfigSettings.ConfiguredSinks == null) 
				return;

			// Each configured sink is flushed before it is disposed.
			foreach (ILogSink filterSink in logApi.ConfigSettings.ConfiguredSinks.Values)
			{
				filterSink.Flush();
				filterSink.Dispose();

			}
		}
	}
}
