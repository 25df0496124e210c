/*
 * Checks what the file sinks write: the flat sink's text layout, the XML sink's one element per
 * line, and rollover by size and by time. Shop and Color are enums used as event codes and
 * property keys, and they are written as Type.Member, for example Shop.Order or Color.Red. Each
 * test configures its sinks through LogDomain, logs inside the separate domain and then reads the
 * files from the folder that Run returns.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;
using Minerex.Financial.Core.Logging;
using Xunit;

namespace Minerex.Tests
{
	public enum Shop { Order, Payment, Refund, Audit }

	public enum Color { Red }

	public class FileSinkTests
	{
		const string Sync = "<SynchronousMode>true</SynchronousMode>";

		[Fact]
		public void FlatFileHoldsEveryEventWithItsProperties()
		{
			// The sink's category filter lists TraceLow so that the Audit event, which is logged
			// at TraceLow, is kept. ProcessProperties adds region to the process message.
			string dir = LogDomain.Run(
				"<LogSinks>" + LogDomain.FlatSink("main", "<SinkCategoryFilter>Error|Info|Warning|TraceLow</SinkCategoryFilter>") + "</LogSinks><LogDefaults>" + Sync
				+ "<ProcessProperties><property name=\"region\" value=\"north\"/></ProcessProperties></LogDefaults>",
				() =>
				{
					// The hashtable and application name passed here appear in the ProcessMsg
					// block, next to region from the configuration.
					Logger.StartLogging(new Hashtable { { "build", "7" } }, "ShopApp", "1.2");
					// The nested adds give a context with user and a Color.Red key. The expected
					// output lists them after SequenceNumber in the order amount, Color.Red, user.
					ILogContext ctx = ContextBuilder.Add(ContextBuilder.Add(null, "user", "alice"), Color.Red, 2.5);
					ILogContext order = Logger.Log(ctx, Shop.Order, Category.Info, "amount", 12);
					// EndTimeSpan writes a separate EndMsg line for the order.
					Logger.EndTimeSpan(order);
					// Logging from the order's context adds PreviousId, and the enum pair becomes
					// the property line Shop.Order=Color.Red.
					Logger.Log(order, Shop.Payment, Category.Info, Shop.Order, Color.Red);
					Logger.Log(null, Shop.Refund, Category.Warning, "reason", "late");
					Logger.Log(null, Shop.Audit, Category.TraceLow, Color.Red, "x");
					// A plain message is stored as CoreProperty.MsgDetail. An exception is logged
					// as CoreEvent.ExceptionTrace, with its text in CoreProperty.ExceptionInfo.
					Logger.Log(Category.Error, "plain message");
					Logger.Log(Category.Error, new InvalidOperationException("broken"));
					// A session event is written as a "TF Session Created" block that includes its
					// own properties.
					Logger.LogEvent(new SessionEvent { SessionId = Guid.NewGuid(), UserId = "alice", Properties = new Hashtable { { "client", "web" } } });
					Logger.EndLogging();
				});
			string text = File.ReadAllText(Path.Combine(dir, "main.log"));

			Assert.Contains("ProcessMsg:", text);
			Assert.Contains("    CoreProperty.ApplicationName=ShopApp", text);
			Assert.Contains("    region=north", text);
			Assert.Contains("    build=7", text);
			// \r is stripped so the multi-line patterns match whatever line ending the sink used.
			Assert.Matches(@"Info:[^\n]*:Shop.Order:MsgId=[^\n]*\n    InternalProperty.SequenceNumber=\d+\n    amount=12\n    Color.Red=2.5\n    user=alice\n", text.Replace("\r", ""));
			Assert.Contains("EndMsg:Shop.Order:", text);
			Assert.Matches(@"Shop.Payment:[^\n]*:PreviousId=[^\n]*\n(    .*\n)*    Shop.Order=Color.Red", text.Replace("\r", ""));
			Assert.Contains("    reason=late", text);
			Assert.Contains("TraceLow:", text);
			Assert.Contains("    CoreProperty.MsgDetail=plain message", text);
			Assert.Contains("CoreEvent.ExceptionTrace", text);
			Assert.Contains("    CoreProperty.ExceptionInfo=System.InvalidOperationException: broken", text);
			Assert.Contains("TF Session Created: UserId = alice", text);
			Assert.Contains("    client=web", text);
			// The new transaction opened by a null-context event shows up as a "TDLS Transaction"
			// record.
			Assert.Contains("TDLS Transaction: TransactionId = ", text);
		}

		[Fact]
		public void XmlFileHoldsEachMessageAsAnElement()
		{
			string dir = LogDomain.Run(
				"<LogSinks><LogSink type=\"XmlFile\"><parameter name=\"SinkName\" value=\"xml\"/><parameter name=\"logfile\" value=\"$DIR/main.xml\"/></LogSink></LogSinks>"
				+ "<LogDefaults>" + Sync + "</LogDefaults>",
				() =>
				{
					ILogContext order = Logger.Log(ContextBuilder.Add(null, "user", "alice"), Shop.Order, Category.Info);
					Logger.EndTimeSpan(order);
					Logger.LogEvent(new SessionEvent { SessionId = Guid.NewGuid(), UserId = "alice" });
					Logger.EndLogging();
				});
			// Each line of the XML file is parsed as its own document with one root element.
			XmlElement[] messages = File.ReadAllLines(Path.Combine(dir, "main.xml")).Select(line =>
			{
				XmlDocument document = new XmlDocument();
				document.LoadXml(line);
				return document.DocumentElement;
			}).ToArray();

			XmlElement evt = messages.Single(m => m.Name == "Event");
			Assert.Equal("Shop.Order", evt.GetAttribute("EventCode"));
			// Category is written as the enum's unsigned numeric value, not its name.
			Assert.Equal(((uint)Category.Info).ToString(), evt.GetAttribute("Category"));
			Assert.Equal("alice", evt.SelectSingleNode("Property[@name='user']/@value").Value);
			// SetEndTime refers back to the event by MsgId, and the Transaction record shares the
			// event's TranId.
			Assert.Equal(evt.GetAttribute("MsgId"), messages.Single(m => m.Name == "SetEndTime").GetAttribute("MsgId"));
			Assert.NotEmpty(messages.Single(m => m.Name == "SetEndTime").GetAttribute("EndTime"));
			Assert.Equal(evt.GetAttribute("TranId"), messages.First(m => m.Name == "Transaction").GetAttribute("TranId"));
			Assert.Equal("alice", messages.Single(m => m.Name == "Session").GetAttribute("UserId"));
			// One run is expected to write two Process elements.
			Assert.Equal(2, messages.Count(m => m.Name == "Process"));
		}

		[Fact]
		public void FilesRollOverBySizeAndTime()
		{
			// The size sink's name uses $INSTANCEDATE$, $INSTANCETIME$ and $RANDOM$, which the
			// checks expect as an 8-digit date, 8 digits of time and a 1 to 3 digit number. With a
			// 600-byte limit and two rollovers, the 11 events leave three files: the live .log
			// plus .log.1 and .log.2, each at most 600 bytes. The time sink rolls over at a time 2
			// seconds ahead.
			string dir = LogDomain.Run(
				"<LogSinks>" + LogDomain.FlatSink("size-$INSTANCEDATE$-$INSTANCETIME$-$RANDOM$", "<parameter name=\"maxlogFilesize\" value=\"600\"/><parameter name=\"maxrollovers\" value=\"2\"/>")
				+ LogDomain.FlatSink("time", "<parameter name=\"rolloverTime\" value=\"" + DateTime.Now.AddSeconds(2).ToString("HH:mm:ss") + "\"/>")
				+ "</LogSinks><LogDefaults>" + Sync + "</LogDefaults>",
				() =>
				{
					for (int i = 0; i < 10; i++)
						Logger.Log(null, Shop.Order, Category.Info, "n", i);
					// The 3-second sleep passes the time sink's rollover point, so n=10 goes into
					// a fresh time.log while earlier events stay in time.log.1.
					System.Threading.Thread.Sleep(3000);
					Logger.Log(null, Shop.Order, Category.Info, "n", 10);
				});
			// Sorting by name puts the live ".log" file ahead of ".log.1" and ".log.2".
			string[] sized = Directory.GetFiles(dir, "size-*").Select(Path.GetFileName).OrderBy(f => f).ToArray();
			Assert.Equal(3, sized.Length);
			Assert.Matches(@"^size-" + DateTime.Now.ToString("yyyyMMdd") + @"-\d{8}-\d{1,3}\.log$", sized[0]);
			Assert.EndsWith(".log.1", sized[1]);
			Assert.EndsWith(".log.2", sized[2]);
			Assert.True(sized.All(f => new FileInfo(Path.Combine(dir, f)).Length <= 600));
			// The newest event is in the live file, not in a rolled one.
			Assert.Contains("n=10", File.ReadAllText(Path.Combine(dir, sized[0])));

			Assert.Contains("n=10", File.ReadAllText(Path.Combine(dir, "time.log")));
			Assert.DoesNotContain("n=10", File.ReadAllText(Path.Combine(dir, "time.log.1")));
		}
	}
}
