using System;
using System.Globalization;

namespace Minerex.Financial.Core.Logging.Common
{
	/// <summary>
	/// Writes the logging framework's own errors, warnings and notes, and turns enum values into the
	/// names that properties and event codes are known by.
	/// </summary>
	internal static class Utility
	{
		internal static void WriteError(Exception exception, RollingFile file)
		{
			Write("ERROR", exception.ToString(), file);
		}

		internal static void WriteError(string message, RollingFile file)
		{
			Write("ERROR", message, file);
		}

		internal static void WriteError(Exception exception, string message, RollingFile file)
		{
			Write("ERROR", message + Environment.NewLine + exception, file);
		}

		internal static void WriteWarning(string message, RollingFile file)
		{
			Write("WARNING", message, file);
		}

		internal static void WriteInfo(string message, RollingFile file)
		{
			Write("INFO", message, file);
		}

		/// <summary>
		/// The type name, a dot and the value name, e.g. "CoreEvent.DebugTrace", so an event-code
		/// filter "CoreEvent.*" selects every code of that enum. Null gives an empty string.
		/// </summary>
		internal static string ConvertToString(Enum value)
		{
			if (value == null)
				return string.Empty;

			return value.GetType().Name + "." + value.ToString();
		}

		/// <summary>
		/// Without a file the line goes to standard error, which is flushed here at the end of logging.
		/// </summary>
		internal static void Dispose()
		{
			Console.Error.Flush();
		}

		private static void Write(string level, string message, RollingFile file)
		{
			string line = string.Format("{0} {1}: {2}",
				DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo), level, message);

			if (file != null)
				file.WriteLine(line);
			else
				Console.Error.WriteLine(line);
		}
	}
}
