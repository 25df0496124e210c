using System.Collections;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// This interface abstracts the distribution of the events to multiple 
	/// sinks. This is to make sure that similar events are routed to the same 
	/// sink. For example: All the events that are sent for the same thread and 
	/// that fall under the same transactions are sent to the same sink.
	/// 
	/// NOTE: The effect of having multiple sinks will be leaving holes in the XML
	/// schema. For example, the first event might be routed to the first sink, the
	/// second and the third might be sent to the second sink, which might
	/// start a new event sequence. Thus in case of multiple sinks we will be
	/// particularly leaving a lot of holes.
	/// </summary>
	internal interface ILogSinkDistributor : ILogSink
	{
		#region public methods

		/// <summary>
		/// The set of sinks that events are routed across. As the note above says, spreading
		/// related events over several sinks can leave gaps in each sink's event sequence.
		/// </summary>
		ICollection SinkDistributionList { get; set; }

		#endregion
	} // interface
}
