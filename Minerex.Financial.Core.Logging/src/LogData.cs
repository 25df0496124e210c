/*
 * Field holder that carries one entry's category, priority, event id, severity, message and extra
 * properties to the logging block. The constructor starts the property table empty, so callers can
 * add to it without checking for null.
 */
using System.Collections;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Minerex.Financial.Core.Logging
{
	/// <summary> Used to pass data to LoggingBlock </summary>
	internal class LogData
	{
		internal string category;
		internal int priority;
		internal int eventId;
		internal Severity severity;

		internal Hashtable properties;
		internal string message;

		internal LogData(string category, int priority)
		{
			this.category = category;
			this.message = string.Empty;
			this.severity = Severity.Unspecified;
			this.priority = priority;
			this.eventId = 0;
			this.properties = new Hashtable();
		}
	}
}
