namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// Defines the contract for the CollectionQueues
	/// </summary>
	internal interface ILogQueue
	{
		/// <summary>
		/// Obtain the number of events in the queue.
		/// </summary>
		/// <value>Number of events in the queue.</value>
		int EventCount { get; }

		/// <summary>
		/// Dequeues the next event from the queue.
		/// </summary>
		/// <returns>The event that was dequeued.</returns>
		ContextItem DequeueEvent();

		/// <summary>
		/// Queues the specified event
		/// </summary>
		/// <param name="context">The event to be queued</param>
		void QueueEvent(ContextItem context);

		/// <summary>
		/// Peek at the next event in the queue. Does not remove it though.
		/// </summary>
		/// <returns>The event peeked at.</returns>
		ContextItem PeekEvent();

		/// <summary>
		/// Obtain the number of completed events in the queue.
		/// </summary>
		/// <value>Number of completed events in the queue.</value>
		int CompletedEventCount { get; }

		/// <summary>
		/// Queues the specified event that has been completed.
		/// </summary>
		/// <param name="context">The event to be queued</param>
		void QueueCompletedEvent(ContextItem context);

		/// <summary>
		/// Dequeues the next completed event from the queue.
		/// </summary>
		/// <returns>The event that was dequeued.</returns>
		ContextItem DequeueCompletedEvent();
	}
}
