namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// A logging context as the application holds it: a chain of properties and events that later
	/// calls build on.
	/// </summary>
	public interface ILogContext
	{
	}
}
