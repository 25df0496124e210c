namespace Minerex.Financial.Core.Logging.Common
{
	internal static class Constants
	{
		/// <summary>
		/// The ".*" that ends an event-code filter; trimmed off to leave the prefix to match.
		/// </summary>
		internal static readonly char[] EventCodeSuffixChars = { '.', '*' };
	}
}
