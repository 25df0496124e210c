using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Minerex.Financial.Core.Logging;
using Xunit;

namespace Minerex.Tests
{
	public class HostSinkTests
	{
		static string NetworkSink(int port)
		{
			return "<LogSinks><LogSink type=\"TdlsNetwork\"><parameter name=\"SinkName\" value=\"net\"/><parameter name=\"ipaddress\" value=\"127.0.0.1\"/>"
				+ "<parameter name=\"port\" value=\"" + port + "\"/></LogSink></LogSinks><LogDefaults><SynchronousMode>true</SynchronousMode></LogDefaults>";
		}

		[Fact]
		public void NetworkSinkSendsToTheLogService()
		{
			// Port 0 lets the system choose a free port, which is then read back from
			// LocalEndpoint.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			StringWriter received = new StringWriter();
			// LogService.Serve copies whatever arrives into received on a background thread, so
			// the test has to wait for content instead of reading at once.
			new Thread(() => LogService.Serve(listener, received)) { IsBackground = true }.Start();

			LogDomain.Run(NetworkSink(port), () =>
			{
				Logger.EndTimeSpan(Logger.Log(null, Shop.Order, Category.Info, "user", "alice"));
				Logger.EndLogging();
			});
			// Waits up to five seconds for the SetEndTime message before splitting the received
			// text into lines.
			Assert.True(SpinWait.SpinUntil(() => received.ToString().Contains("<SetEndTime "), 5000));
			string[] messages = received.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Contains(messages, m => m.StartsWith("<Event ") && m.Contains("EventCode=\"Shop.Order\"") && m.Contains("<Property name=\"user\" value=\"alice\""));
			Assert.Contains(messages, m => m.StartsWith("<Transaction "));
			Assert.Contains(messages, m => m.StartsWith("<Process "));
			// Once the listener stops, nothing accepts connections on that port, so the second run
			// cannot connect at startup.
			listener.Stop();

			LogDomain.Run(NetworkSink(port), () =>
			{
				// IsInit is expected to throw. Its text goes into the domain slot "error", which
				// Run copies into LastError after the callback.
				AppDomain.CurrentDomain.SetData("error", Assert.ThrowsAny<Exception>(() => Logger.IsInit).ToString());
			});
			Assert.Contains("Unable to initialize connection at startup:127.0.0.1:" + port, LogDomain.LastError);
		}

		[Fact]
		public void LoggingBlockSinkWritesToTheTraceListeners()
		{
			// defaultcategory and defaultpriority apply when the context gives no EventGroup or
			// Priority. The refund event sets both to Billing and 9, and those replace the
			// defaults in its line.
			string dir = LogDomain.Run(
				"<LogSinks><LogSink type=\"LoggingBlock\"><parameter name=\"SinkName\" value=\"block\"/><parameter name=\"defaultcategory\" value=\"Shop\"/>"
				+ "<parameter name=\"defaultpriority\" value=\"3\"/></LogSink></LogSinks><LogDefaults><SynchronousMode>true</SynchronousMode></LogDefaults>",
				() =>
				{
					Logger.Log(null, Shop.Payment, Category.Warning, "user", "alice");
					ILogContext routed = ContextBuilder.Add(ContextBuilder.Add(null, CoreProperty.EventGroup, "Billing"), CoreProperty.Priority, 9);
					Logger.Log(routed, Shop.Refund, Category.Error);
					Logger.EndLogging();
				},
				"<system.diagnostics><trace autoflush=\"true\"><listeners><add name=\"file\" type=\"System.Diagnostics.TextWriterTraceListener\" initializeData=\"$DIR/trace.log\"/></listeners></trace></system.diagnostics>");
			// The trace listener in the extra config writes trace.log in the test folder with
			// autoflush on.
			string[] lines = LogDomain.Lines(dir, "trace.log");
			string payment = lines.Single(l => l.Contains("Message=Shop.Payment"));
			// Each line starts with category, priority, severity and EventId; the payment gets
			// EventId 1, the refund 2. Context properties and the TDLS category follow after bars.
			Assert.StartsWith("Shop: Priority=3 Severity=Warning EventId=1 ", payment);
			Assert.Contains("| user=alice", payment);
			Assert.Contains("| TDLS Category=Warning", payment);
			Assert.StartsWith("Billing: Priority=9 Severity=Error EventId=2 ", lines.Single(l => l.Contains("Message=Shop.Refund")));
		}

		[Fact]
		public void EventLogSinkWritesEntries()
		{
			string dir = LogDomain.Run(
				"<LogSinks><LogSink type=\"EventLog\"><parameter name=\"SinkName\" value=\"events\"/><parameter name=\"source\" value=\"ShopApp\"/>"
				+ "<parameter name=\"logname\" value=\"ShopLog\"/><SinkCategoryFilter>Error|Info|Security</SinkCategoryFilter></LogSink></LogSinks><LogDefaults><SynchronousMode>true</SynchronousMode></LogDefaults>",
				() =>
				{
					// Points Mono's event log at a folder under the test directory so that entries
					// can be read back here.
					Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + LogDomain.Dir + "/eventlog");
					Logger.Log(null, Shop.Order, Category.Info, "user", "alice");
					Logger.Log(null, Shop.Payment, Category.Error);
					Logger.Log(null, Shop.Audit, Category.Security);
					Logger.EndLogging();

					// The entries are read inside the domain action, after EndLogging.
					EventLogEntry[] entries = new EventLog("ShopLog").Entries.Cast<EventLogEntry>().ToArray();
					Assert.Contains(entries, e => e.Source == "ShopApp" && e.EntryType == EventLogEntryType.Information && e.Message.Contains("Event=Shop.Order") && e.Message.Contains("user=alice"));
					// Error events are expected as Warning entries, Security events as
					// FailureAudit, and the transaction record as SuccessAudit.
					Assert.Contains(entries, e => e.EntryType == EventLogEntryType.Warning && e.Message.StartsWith("Category=Error"));
					Assert.Contains(entries, e => e.EntryType == EventLogEntryType.FailureAudit && e.Message.Contains("Event=Shop.Audit"));
					Assert.Contains(entries, e => e.EntryType == EventLogEntryType.SuccessAudit && e.Message.StartsWith("TDLS Transaction"));
				});
		}
	}
}
