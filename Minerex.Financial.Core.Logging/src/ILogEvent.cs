namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// An event object that the application builds itself and hands to Logger.LogEvent.
	/// </summary>
	public interface ILogEvent
	{
	}
}
