namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// How much detail the application is asked to log. Minimal is what callers get while logging
	/// is off; the others are set from configuration.
	/// </summary>
	public enum VerboseLevel
	{
		Minimal,
		VeryLow,
		Low,
		Medium,
		High,
		VeryHigh
	}
}
