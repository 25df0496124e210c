/*
 * Serves as the abstract base for log sinks. Every ILogSink member is an empty virtual method, so
 * a derived sink overrides only the steps it handles and silently ignores the rest. Each sink has
 * a fixed name and a SinkFilterManager that the constructor creates, and to which SinkDistributor
 * later adds filter groups.
 */
using System;

namespace Minerex.Financial.Core.Logging
{	
	internal abstract class LogSink : ILogSink
	{
		protected string sinkName = string.Empty;
		protected SinkFilterManager filterMgr=null;
		/// <summary>
		/// The setter replaces the whole manager, including the category filter the constructor
		/// installed.
		/// </summary>
		public SinkFilterManager FilterManager { get {return filterMgr;} set {filterMgr = value;} }

		public LogSink(string sinkName) 
		{	
			this.sinkName = sinkName;
			filterMgr = new SinkFilterManager();
			// Every new sink starts with this same category filter value until filter groups are
			// added or the manager is replaced.
			filterMgr.SinkCategoryFilter = new CategoryFilter(252u);
		}
		public string SinkName { get { return sinkName; } }

		public virtual void StartEventMessage(Guid msgId, Enum eventCode, string eventCodeStr,
											Category category, DateTime startTime, 
											Guid tranId, string procId){}

		public virtual void StartEventMessage(Guid msgId, Enum eventCode, string eventCodeStr,
											Category category, DateTime startTime, 
											Guid tranId, string procId, Guid previousId){}
		public virtual void StartEndTimeMessage(Enum eventCode, string eventCodeStr, Guid msgId){}
		public virtual void StartProcessMessage(string msgId, DateTime startTime){}
		public virtual void StartGapMessage(Guid msgId, int gapCount, DateTime gapTime, string procId){}
		public virtual void SetEndTime(DateTime endTime){}
		public virtual void StartMessage(ILogEvent eventObj, string procId, DateTime startTime){}

		public virtual void Add(string propertyName, Enum propertyValue, int seqNum){}
		public virtual void Add(string propertyName, string propertyValue, int seqNum){}
		public virtual void Add(string propertyName, int propertyValue, int seqNum){}
		public virtual void Add(string propertyName, double propertyValue, int seqNum){}
		public virtual void EndMessage(){}

		public virtual void Flush() { }
		public virtual void Dispose() { }
	}	

}
