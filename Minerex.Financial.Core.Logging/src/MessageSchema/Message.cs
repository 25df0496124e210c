/*
 * Builds each log message as a detached XML element. A subclass passes its element name to the
 * base constructor and stores its fields as attributes through Set, writing times in the
 * round-trip "o" format and numbers in invariant culture so the text does not depend on the
 * thread's culture. Add appends Property children, SetEndTime adds an attribute later, and
 * ToXmlString or ToXml hand the result on.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Minerex.Financial.Core.Logging.MessageSchema
{
	/// <summary>
	/// One log message as a single XML element: its fields are attributes, each property a
	/// Property child with name, value and sequence number, and the end time an attribute added
	/// when it is known.
	/// </summary>
	internal abstract class Message
	{
		private readonly XmlElement element;

		protected Message(string kind)
		{
			// A new XmlDocument owns every message, but the element is never appended to it; it
			// stays a fragment whose OwnerDocument Add uses to create children.
			element = new XmlDocument().CreateElement(kind);
		}

		protected void Set(string name, string value)
		{
			element.SetAttribute(name, value);
		}

		protected void Set(string name, DateTime value)
		{
			// The "o" format keeps fractional seconds and, for local or UTC values, the offset or
			// Z, so the exact time can be parsed back.
			Set(name, value.ToString("o", DateTimeFormatInfo.InvariantInfo));
		}

		/// <summary>
		/// The same name may be added more than once, giving several Property children; seqNum is
		/// written as given, not checked for order or uniqueness.
		/// </summary>
		internal void Add(string name, string value, int seqNum)
		{
			XmlElement property = element.OwnerDocument.CreateElement("Property");
			property.SetAttribute("name", name);
			property.SetAttribute("value", value);
			property.SetAttribute("seqNum", seqNum.ToString(NumberFormatInfo.InvariantInfo));
			element.AppendChild(property);
		}

		internal void SetEndTime(DateTime endTime)
		{
			// SetAttribute replaces an existing EndTime, so a second call overwrites the first.
			Set("EndTime", endTime);
		}

		internal string ToXmlString()
		{
			return element.OuterXml;
		}

		internal XmlElement ToXml()
		{
			// This is the live element, not a copy, so changes the caller makes also show in later
			// ToXmlString calls.
			return element;
		}
	}

	internal class EventMessage : Message
	{
		internal EventMessage(Guid msgId, string eventCodeStr, uint category, DateTime startTime, Guid tranId, string procId)
			: base("Event")
		{
			Set("MsgId", msgId.ToString());
			Set("EventCode", eventCodeStr);
			// The mask is written as a decimal number, e.g. Error | Warning, 0x08 | 0x20 = 0x28,
			// becomes "40".
			Set("Category", category.ToString(NumberFormatInfo.InvariantInfo));
			Set("StartTime", startTime);
			Set("TranId", tranId.ToString());
			Set("ProcId", procId);
		}

		internal EventMessage(Guid msgId, string eventCodeStr, uint category, DateTime startTime, Guid tranId, string procId, Guid previousId)
			: this(msgId, eventCodeStr, category, startTime, tranId, procId)
		{
			// New attributes are appended in order, so PreviousId comes after the six set by the
			// chained constructor.
			Set("PreviousId", previousId.ToString());
		}
	}

	internal class SetEndTimeMessage : Message
	{
		internal SetEndTimeMessage(Guid msgId) : base("SetEndTime")
		{
			Set("MsgId", msgId.ToString());
		}
	}

	internal class ProcessMessage : Message
	{
		internal ProcessMessage(string msgId, DateTime startTime) : base("Process")
		{
			// Unlike the other messages, the id arrives as a string and is written unchanged.
			Set("MsgId", msgId);
			Set("StartTime", startTime);
		}
	}

	internal class GapMessage : Message
	{
		internal GapMessage(Guid msgId, int gapCount, DateTime gapTime, string procId) : base("Gap")
		{
			Set("MsgId", msgId.ToString());
			Set("GapCount", gapCount.ToString(NumberFormatInfo.InvariantInfo));
			Set("GapTime", gapTime);
			Set("ProcId", procId);
		}
	}

	internal class TransactionMessage : Message
	{
		internal TransactionMessage(Guid sessionId, Guid transactionId, DateTime startTime) : base("Transaction")
		{
			Set("SessionId", sessionId.ToString());
			Set("TranId", transactionId.ToString());
			Set("StartTime", startTime);
		}
	}

	internal class SessionMessage : Message
	{
		internal SessionMessage(Guid sessionId, string userId, string subId, string description, string clientIPAddress, DateTime startTime, string procId)
			: base("Session")
		{
			Set("SessionId", sessionId.ToString());
			Set("UserId", userId);
			Set("SubId", subId);
			Set("Description", description);
			Set("ClientIPAddress", clientIPAddress);
			Set("StartTime", startTime);
			Set("ProcId", procId);
		}
	}
}
