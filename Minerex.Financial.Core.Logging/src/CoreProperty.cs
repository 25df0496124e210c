namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// Property names that the logging library writes, or reads back from the application's
	/// properties (EventGroup and Priority for the logging block sink, SessionIdentifier for the
	/// transaction record).
	/// </summary>
	public enum CoreProperty
	{
		SessionIdentifier,
		AdditionalData,
		ExceptionInfo,
		MsgDetail,
		ApplicationName,
		ApplicationVersion,
		HostName,
		HostAddress,
		ProcessAcctName,
		PID,
		ProcessName,
		LegacyEvent,
		AuthId1,
		SessionId,
		EventGroup,
		Priority
	}
}
