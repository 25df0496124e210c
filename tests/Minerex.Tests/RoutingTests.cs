/*
 * Checks how events are routed. It covers the asynchronous queue with its size limit and gap
 * reporting, per-sink category and message filters, event-code distribution to named or null
 * sinks, and filter changes read from a watched file. Numbers reads the n property values of a
 * flat file in written order, so a test can compare exactly which logged calls reached which sink.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Minerex.Financial.Core.Logging;
using Xunit;

namespace Minerex.Tests
{
	public class RoutingTests
	{
		[Fact]
		public void AsynchronousLoggingDrainsAndReportsDroppedEvents()
		{
			string dir = LogDomain.Run(
				"<LogSinks><LogSink type=\"XmlFile\"><parameter name=\"SinkName\" value=\"xml\"/><parameter name=\"logfile\" value=\"$DIR/main.xml\"/></LogSink></LogSinks>"
				+ "<LogDefaults><SynchronousMode>false</SynchronousMode><MaxLogQueueSize>3</MaxLogQueueSize></LogDefaults>",
				() =>
				{
					// IsInit makes sure logging is set up. Waiting for EventCount to reach zero
					// then empties the queue, so all three slots are free for the burst.
					Assert.True(Logger.IsInit);
					LogApi api = LogApi.Singleton();
					while (api.Queue.EventCount > 0)
						Thread.Sleep(10);
					// While the writer thread can't persist, the queue takes three events and drops the rest.
					lock (api.LogSinkDistributor)
					{
						for (int i = 0; i < 10; i++)
							Logger.Log(null, Shop.Order, Category.Info, "n", i);
					}
					// After the lock is released, EndLogging lets the writer persist the three
					// queued events and then a Gap record. The checks expect that record after the
					// last Event.
					Logger.EndLogging();
				});
			string text = File.ReadAllText(Path.Combine(dir, "main.xml"));
			Assert.Equal(3, Regex.Matches(text, "<Event ").Count);
			// 10 events minus the 3 the queue held gives GapCount 7.
			Assert.Matches("<Gap [^>]*GapCount=\"7\"", text);
			Assert.True(text.IndexOf("<Gap ") > text.LastIndexOf("<Event "));
			Assert.Matches("<Process [^>]*EndTime=", text);
		}

		[Fact]
		public void EventsReachTheSinksTheirRulesAllow()
		{
			// errors accepts only Error. trace accepts Info, plus TraceLow or TraceHigh events
			// whose code matches Shop.* and whose user is exactly admin or contains ops.
			// Shop.Refund is distributed to a null sink, and Shop.Audit goes only to errors.
			string dir = LogDomain.Run(
				"<LogSinks>" + LogDomain.FlatSink("errors", "<SinkCategoryFilter>Error</SinkCategoryFilter>")
				+ LogDomain.FlatSink("trace", "<SinkCategoryFilter>Info</SinkCategoryFilter><MessageFilters><FilterGroup><GroupCategoryFilter>TraceLow|TraceHigh</GroupCategoryFilter>"
					+ "<EventCodeList><eventcode>Shop.*</eventcode></EventCodeList><PropertyFilter><property>user</property>"
					+ "<value valueToMatch=\"admin\"/><value valueToMatch=\"ops\" matchType=\"Contains\"/></PropertyFilter></FilterGroup></MessageFilters>")
				+ "</LogSinks><LogDefaults><SynchronousMode>false</SynchronousMode><PreQueueFilter>true</PreQueueFilter><EventCodeDistributionList>"
				+ "<EventCodeDistribution><eventcode>Shop.Refund</eventcode><NullSink/></EventCodeDistribution>"
				+ "<EventCodeDistribution><eventcode>Shop.Audit</eventcode><SinkName>errors</SinkName></EventCodeDistribution>"
				+ "</EventCodeDistributionList></LogDefaults>",
				() =>
				{
					ILogContext admin = ContextBuilder.Add(null, "user", "admin");
					ILogContext guest = ContextBuilder.Add(null, "user", "guest");
					// n=1 is Error, so it reaches errors only. The other event in errors is n=8,
					// an Audit event at Error.
					Logger.Log(null, Shop.Order, Category.Error, "n", 1);
					ILogContext first = Logger.Log(admin, Shop.Order, Category.TraceLow, "n", 2);
					// guest matches neither user value, so n=3 is dropped.
					Logger.Log(guest, Shop.Order, Category.TraceLow, "n", 3);
					// dev-ops passes the Contains match and Shop.Payment matches Shop.*, so n=4
					// reaches trace.
					Logger.Log(ContextBuilder.Add(null, "user", "dev-ops"), Shop.Payment, Category.TraceHigh, "n", 4);
					// CoreEvent.DebugTrace fails the Shop.* code list, so n=5 is dropped even with
					// the admin user.
					Logger.Log(admin, CoreEvent.DebugTrace, Category.TraceLow, "n", 5);
					Logger.Log(null, Shop.Refund, Category.Error, "n", 6);
					// Audit is routed only to errors, which refuses Info, so n=7 reaches no file.
					Logger.Log(null, Shop.Audit, Category.Info, "n", 7);
					Logger.Log(null, Shop.Audit, Category.Error, "n", 8);
					// first still carries user=admin, so this TraceLow payment (n=9) passes the
					// trace filter group.
					Logger.Log(first, Shop.Payment, Category.TraceLow, "n", 9);
					Logger.Log(null, Shop.Order, Category.Info, "n", 10);
					// PersistenceCheck answers the same routing question without logging: admin
					// passes, guest fails, and Refund goes nowhere.
					Assert.True(Logger.PersistenceCheck(admin, Shop.Order, Category.TraceLow));
					Assert.False(Logger.PersistenceCheck(guest, Shop.Order, Category.TraceLow));
					Assert.False(Logger.PersistenceCheck(null, Shop.Refund, Category.Error));
					Logger.EndLogging();
				});
			Assert.Equal(new[] { 1, 8 }, Numbers(dir, "errors.log"));
			Assert.Equal(new[] { 2, 4, 9, 10 }, Numbers(dir, "trace.log"));
		}

		[Fact]
		public void FilterFileChangesWhatSinksAccept()
		{
			// The library watches the file named by DynamicFilterUpdateFile. The test writes three
			// versions of it and waits up to ten seconds each time for PersistenceCheck to reflect
			// the change.
			LogDomain.Run(
				"<LogSinks>" + LogDomain.FlatSink("main") + LogDomain.FlatSink("other") + "</LogSinks><LogDefaults><SynchronousMode>true</SynchronousMode>"
				+ "<DynamicFilterUpdateFile>$DIR/filters/update.xml</DynamicFilterUpdateFile></LogDefaults>",
				() =>
				{
					string file = LogDomain.Dir + "/filters/update.xml";
					// Before any update, no sink accepts TraceLow.
					Assert.False(Logger.PersistenceCheck(null, Shop.Order, Category.TraceLow));

					// A group with SinkName main lets TraceLow into main only, so n=1 lands in
					// main.log alone.
					File.WriteAllText(file, "<Filters><FilterGroup><GroupCategoryFilter>TraceLow</GroupCategoryFilter><SinkName>main</SinkName></FilterGroup></Filters>");
					Assert.True(SpinWait.SpinUntil(() => Logger.PersistenceCheck(null, Shop.Order, Category.TraceLow), 10000));
					Logger.Log(null, Shop.Order, Category.TraceLow, "n", 1);

					// RemoveAllFilterMsg drops the added filters, so n=2 reaches no file.
					File.WriteAllText(file, "RemoveAllFilterMsg");
					Assert.True(SpinWait.SpinUntil(() => !Logger.PersistenceCheck(null, Shop.Order, Category.TraceLow), 10000));
					Logger.Log(null, Shop.Order, Category.TraceLow, "n", 2);

					// A group with no SinkName applies to every sink, so n=3 lands in both files.
					File.WriteAllText(file, "<Filters><FilterGroup><GroupCategoryFilter>TraceHigh</GroupCategoryFilter></FilterGroup></Filters>");
					Assert.True(SpinWait.SpinUntil(() => Logger.PersistenceCheck(null, Shop.Order, Category.TraceHigh), 10000));
					Logger.Log(null, Shop.Order, Category.TraceHigh, "n", 3);
					Logger.EndLogging();

					Assert.Equal(new[] { 1, 3 }, Numbers(LogDomain.Dir, "main.log"));
					Assert.Equal(new[] { 3 }, Numbers(LogDomain.Dir, "other.log"));
				});
		}

		/// <summary>
		/// The values of the "n" properties written to the file, in order.
		/// </summary>
		internal static int[] Numbers(string dir, string file)
		{
			// Property lines start with four spaces, and Substring(6) skips "    n=" before the
			// number.
			return LogDomain.Lines(dir, file).Where(l => l.StartsWith("    n=")).Select(l => int.Parse(l.Substring(6))).ToArray();
		}
	}
}
