using System;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// A transient object representing information about dropped events.
	/// </summary>
	internal class GapEventItem : ContextItem 
	{
		#region public properties

		/// <summary>
		/// Gets the count of the number of dropped logs
		/// </summary>
		internal int GapCount
		{
			get { return gapCount; }
		}
		
		/// <summary>
		/// Gets the unique identifier for the Gap item
		/// </summary>
		internal Guid Id
		{
			get 
			{
				// The id is created lazily on first read and then kept, so every read returns the
				// same Guid.
				if (id == Guid.Empty)
					id = Guid.NewGuid();
				return id;
			}
		}

		#endregion 
		
		#region private fields

		int gapCount = 0;
		Guid id = Guid.Empty;
		/// <summary>
		/// Records when the gap item was created, not when the entries were dropped or when it is
		/// persisted.
		/// </summary>
		DateTime gapTime = DateTime.UtcNow;

		#endregion 

		#region constructor

		/// <summary>
		/// Instantiates a gap item with the count of dropped logs
		/// </summary>
		/// <param name="gapCount">The count of logs dropped</param>
		internal GapEventItem(int gapCount)
		{
			this.gapCount = gapCount;
		}
		
		#endregion

		#region internal methods
		
		/// <summary>
		/// Writes gap log as a message block to the log file
		/// </summary>
		internal override void Persist(ILogSinkDistributor sink)
		{
			sink.SinkDistributionList = GetFilteredSinks();

			// Linking to the process message id lets the gap notice be matched with its process
			// record.
			sink.StartGapMessage(Id, GapCount, gapTime, ProcessEventItem.Singleton.GetProcessMessageId());
			sink.EndMessage();
		}

		#endregion
	}
}
