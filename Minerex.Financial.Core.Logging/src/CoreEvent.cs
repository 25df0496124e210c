namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// Event codes that the logging library uses itself.
	/// </summary>
	public enum CoreEvent
	{
		None,
		DebugTrace,
		ExceptionTrace,
		DebugData,
		Disabled
	}
}
