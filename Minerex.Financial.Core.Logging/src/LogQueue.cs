#region Using directives

using System.Threading;
using System.Collections;

#endregion

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// This processes log dispatch queueing and gap handling
	/// </summary>
	internal class LogQueue : ILogQueue
	{
		/// <summary>
		/// Both queues share one lock (this), one size limit and one set of drop counters.
		/// </summary>
		private Queue	eventQueue			= new Queue();
		private Queue	completedEventQueue = new Queue();

		private int		numQueueEventFails		= 0;
		private int		previousQueueEventFails = 0;
		private int		lastGapCount			= 0;
		/// <summary>
		/// Applies to each queue separately. A value of 0 or less drops every event passed to
		/// QueueEvent.
		/// </summary>
		private int		maxQueueSize			= 0;

		internal LogQueue( int maxQueueSize )
		{
			this.maxQueueSize = maxQueueSize;
		}

		/// <summary>
		/// Number of events not being queued to dispatch queue because it has exceeded queue size limit.
		/// </summary>
		public int NumQueueEventFails
		{
			get
			{					
				return numQueueEventFails;
			}
		}
		/// <summary>
		/// Number of failed QueueEvent calls already reported by a gap event.
		/// </summary>
		public int PreviousQueueEventFails
		{
			get
			{					
				return previousQueueEventFails;
			}

		}
		/// <summary>
		/// Number of Event Logs suppressed because queue size was exceeded.
		/// </summary>
		public int LastGapCount
		{
			get
			{					
				return lastGapCount;
			}
		}

		/// <summary>
		/// Reset the gap statistics 
		/// </summary>
		internal void ResetGapStats()
		{						
			lock (this)
			{
				numQueueEventFails = 0;
				previousQueueEventFails = 0;
				lastGapCount = 0;
			}
		}		

		#region Execution queue		

		///<inheritdoc />
		public void QueueEvent(ContextItem context)
		{
			QueueEvent(context,eventQueue);
		}

		///<inheritdoc />
		public ContextItem DequeueEvent()
		{
			return DequeueEvent(eventQueue);
		}

		///<inheritdoc />
		public int EventCount 
		{
			get
			{
				lock (this)
				{
					return eventQueue.Count;
				}
			}
		}

		///<inheritdoc />
		public ContextItem PeekEvent()
		{
			lock (this)
			{
				if (eventQueue.Count == 0)
				{
					return null;
				}
				return eventQueue.Peek() as ContextItem;
			}
		}

		#endregion

		#region Completed dispatch queue		

		///<inheritdoc />
		public int CompletedEventCount 
		{
			get
			{
				lock (this)
				{
					return completedEventQueue.Count;
				}
			}
		}

		///<inheritdoc />
		public void QueueCompletedEvent(ContextItem context)
		{
			QueueEvent(context,completedEventQueue);
		}

		///<inheritdoc />
		public ContextItem DequeueCompletedEvent()
		{
			return DequeueEvent(completedEventQueue);
		}

		#endregion
				
		#region helper methods
		/// <summary>
		/// Queues an event
		/// <param name="context">The event to queue.</param>
		/// </summary>
		private void QueueEvent(ContextItem context, Queue queue)
		{
			// A null context is ignored and is not counted as a drop.
			if (context == null)
			{
				return;
			}

			lock (this)
			{
				if (queue.Count >= maxQueueSize)
				{
					// The event is dropped and only counted. The count is reported later as a gap
					// event by DequeueEvent.
					numQueueEventFails++;
				}
				else
				{
					queue.Enqueue(context);
					// Wakes one thread waiting on this same lock object after an item becomes
					// available.
					Monitor.Pulse(this);
				}
			}
		}

		/// <summary>
		/// Dequeues an event.
		/// Also if new events were dropped since the last gap event, adds a new gap event
		/// of type GapEventItem at the end of the queue
		/// </summary>
		/// <returns>The next ContextItem on the queue.</returns>
		private ContextItem DequeueEvent(Queue queue)
		{
			lock (this)
			{
				//Nothing to dequeue
				if (queue.Count == 0)
				{
					return null;
				}

				// The cast yields null for any non-ContextItem entry.
				ContextItem next = queue.Dequeue() as ContextItem;

				//add a gap event item to the queue
				//if events were dropped since the last gap event
				if ( numQueueEventFails != previousQueueEventFails )
				{
					// The gap size is the number of drops since the last report. For example,
					// fails 7 and previous 4 enqueue a gap of 3. The gap item goes to the tail
					// past the size limit and lands in whichever queue was being dequeued.
					lastGapCount				= numQueueEventFails - previousQueueEventFails;
					previousQueueEventFails		= numQueueEventFails;					
					queue.Enqueue(new GapEventItem(lastGapCount));		
				}
				else
				{
					// LastGapCount describes only the most recent dequeue, not a running total.
					lastGapCount =0;
				}					
				return next;
			}			
		}
		
		#endregion
	}
}
