/*
 * Declares a per-thread logging helper: a settable LogContext, StartLogging with a property
 * dictionary and application name and version, Add overloads naming a property by enum or string
 * with a string, double, int or enum value, and Log overloads taking an event code and Category,
 * optionally with an exception or text, each returning an ILogContext. As an interface it fixes no
 * call order itself.
 */
using System;
using System.Collections;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// Keeps one logging context per thread and logs against it.
	/// </summary>
	public interface ILogContextHelper
	{
		ILogContext LogContext { get; set; }

		void StartLogging(IDictionary properties, string appName, string appVersion);

		void EndLogging();

		void Add(Enum property, string propertyValue);

		void Add(Enum property, double propertyValue);

		void Add(Enum property, int propertyValue);

		void Add(Enum property, Enum propertyValue);

		void Add(string property, string propertyValue);

		void Add(string property, double propertyValue);

		void Add(string property, int propertyValue);

		void Add(string property, Enum propertyValue);

		ILogContext Log(Enum eventCode, Category category);

		ILogContext Log(Enum eventCode, Category category, Exception exception);

		ILogContext Log(Enum eventCode, Category category, string info);

		VerboseLevel GetVerboseLevel();

		bool PersistenceCheck(Enum eventCode, Category category);

		string EncodeLogLinkInfo();

		void DecodeLogLinkInfo(string linkInfo);

		Guid GetMsgId();

		string GetMsgIdForDisplay();

		void ConditionalClearContext();

		void ConditionalClearContext(string userID, string sessionID);
	}
}
