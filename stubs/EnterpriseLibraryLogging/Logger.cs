// Stand-in for Enterprise Library Logging, which no package registry here serves. It keeps only
// what LoggingBlockSink calls: Severity and Logger.Write, which hands each entry to the trace
// listeners that the host application configures under system.diagnostics.
using System.Collections;
using System.Diagnostics;
using System.Text;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
	public enum Severity
	{
		Unspecified,
		Error,
		Warning,
		Information
	}

	public static class Logger
	{
		public static void Write(string message, string category, int priority, int eventId,
			Severity severity, string title, IDictionary properties)
		{
			StringBuilder entry = new StringBuilder();
			entry.AppendFormat("Priority={0} Severity={1} EventId={2} Title={3} Message={4}",
				priority, severity, eventId, title, message);
			foreach (DictionaryEntry property in properties)
				entry.AppendFormat(" | {0}={1}", property.Key, property.Value);

			Trace.WriteLine(entry.ToString(), category);
			Trace.Flush();
		}
	}
}
