/*
 * Checks how log contexts carry message and transaction ids across links, threads and
 * serialization, and where failures inside the library are reported. Each test runs its logging
 * through LogDomain.Run with the section built by Section. It then reads the written files after
 * the domain has ended and matches them with regular expressions. The asserts therefore depend on
 * the flat sink's text layout: headers such as "Shop.Order:MsgId=...:TranId=...:" and property
 * lines indented by four spaces.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Threading;
using Minerex.Financial.Core.Logging;
using Xunit;

namespace Minerex.Tests
{
	public class ContextTests
	{
		/// <summary>
		/// Builds the logging section body: one flat-file sink named main and synchronous mode,
		/// which the later file reads rely on. Extra LogDefaults elements are spliced in through
		/// defaults.
		/// </summary>
		static string Section(string defaults = "")
		{
			return "<LogSinks>" + LogDomain.FlatSink("main") + "</LogSinks><LogDefaults><SynchronousMode>true</SynchronousMode>" + defaults + "</LogDefaults>";
		}

		[Fact]
		public void EventsLoggedOnALinkCarryTheOriginalTransaction()
		{
			string dir = LogDomain.Run(Section(), () =>
			{
				// With a null context the event opens a new transaction, so its message id doubles
				// as the transaction id; the first regex on the file confirms that the two are
				// equal.
				ILogContext order = Logger.Log(null, Shop.Order, Category.Info, "n", 1);
				string[] display = Logger.GetMsgIdForDisplay(order).Split('|');
				// The display id starts with the machine name cut at its first dot.
				Assert.Equal(Environment.MachineName.Split('.')[0], display[0]);

				// For an event that opened its own transaction, the link text is the same 32-digit
				// "N" id on both sides of a bar. Decoding it gives a context that continues that
				// transaction.
				string link = Logger.EncodeLogLinkInfo(order);
				Assert.Equal(Logger.GetMsgId(order).ToString("N") + "|" + Logger.GetMsgId(order).ToString("N"), link);
				Logger.Log(Logger.DecodeLogLinkInfo(link), Shop.Payment, Category.Info, "n", 2);

				// A context with an added property goes through a binary round trip, and logging
				// from the copy must still continue the order's transaction.
				BinaryFormatter formatter = new BinaryFormatter();
				MemoryStream stream = new MemoryStream();
				formatter.Serialize(stream, ContextBuilder.Add(order, "user", "alice"));
				stream.Position = 0;
				Logger.Log((ILogContext)formatter.Deserialize(stream), Shop.Refund, Category.Info, "n", 3);
				Logger.EndLogging();
			});
			string text = File.ReadAllText(Path.Combine(dir, "main.log"));
			Match order = Regex.Match(text, "Shop.Order:MsgId=([^:]+):TranId=([^:]+):");
			Assert.Equal(order.Groups[1].Value, order.Groups[2].Value);
			// The payment, logged from the decoded link, must carry the order's id both as its
			// TranId and as its PreviousId.
			Assert.Matches("Shop.Payment:MsgId=[^:]+:TranId=" + order.Groups[1].Value + ":[^\n]*PreviousId=" + order.Groups[1].Value, text);
			Assert.Matches("Shop.Refund:MsgId=[^:]+:TranId=" + order.Groups[1].Value + ":[^\n]*PreviousId=", text);
			// Exactly one order event and one transaction record: neither the link nor the
			// deserialized copy may repeat the order or start another transaction.
			Assert.Single(Regex.Matches(text, "Shop.Order:"));
			Assert.Single(Regex.Matches(text, "TDLS Transaction"));
		}

		[Fact]
		public void EachThreadKeepsItsOwnContext()
		{
			string dir = LogDomain.Run(Section(), () =>
			{
				// Both threads share one helper. The asserts show that it keeps a separate context
				// per thread, so one user's property never shows up in the other user's events.
				LogContextHelperApi helper = new LogContextHelperApi();
				Thread[] threads = new[] { "alice", "bob" }.Select(user => new Thread(() =>
				{
					helper.Add("user", user);
					helper.Log(Shop.Order, Category.Info);
					// step is added after the first Log, yet the payment still links back to the
					// order through PreviousId, so the helper's context moves on to each event it
					// logs.
					helper.Add("step", 2);
					// The extra text argument is written as CoreProperty.LegacyEvent.
					helper.Log(Shop.Payment, Category.Info, "paid");
				})).ToArray();
				foreach (Thread thread in threads)
					thread.Start();
				foreach (Thread thread in threads)
					thread.Join();

				// With the setting left out of the config, ConditionalClearContext drops the user
				// property and records the two ids as AuthId1 and SessionId.
				helper.Add("user", "carol");
				helper.ConditionalClearContext("u-7", "s-7");
				helper.Log(Shop.Refund, Category.Info);
				helper.EndLogging();
			});
			// Events in the flat file are separated by "----" lines.
			string[] events = File.ReadAllText(Path.Combine(dir, "main.log")).Split(new[] { "----" }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string user in new[] { "alice", "bob" })
			{
				string order = events.Single(e => e.Contains("Shop.Order") && e.Contains("user=" + user));
				Assert.Single(Regex.Matches(order, "user="));
				// Finds the payment through the order's MsgId appearing as its PreviousId, which
				// ties each payment to its own thread's order.
				string payment = events.Single(e => e.Contains("PreviousId=" + Regex.Match(order, "MsgId=([^:]+)").Groups[1].Value));
				Assert.Contains("CoreProperty.LegacyEvent=paid", payment);
				Assert.Contains("step=2", payment);
			}
			string refund = events.Single(e => e.Contains("Shop.Refund"));
			Assert.Contains("CoreProperty.AuthId1=u-7", refund);
			Assert.Contains("CoreProperty.SessionId=s-7", refund);
			Assert.DoesNotContain("user=", refund);

			// Runs the same steps with ConditionalClearContext off: the user property stays and no
			// ids are added.
			dir = LogDomain.Run(Section("<ConditionalClearContext>false</ConditionalClearContext>"), () =>
			{
				LogContextHelperApi helper = new LogContextHelperApi();
				helper.Add("user", "carol");
				helper.ConditionalClearContext("u-7", "s-7");
				helper.Log(Shop.Refund, Category.Info);
				helper.EndLogging();
			});
			refund = File.ReadAllText(Path.Combine(dir, "main.log"));
			Assert.Contains("user=carol", refund);
			Assert.DoesNotContain("AuthId1", refund);
		}

		[Fact]
		public void ErrorsInsideLoggingGoToTheErrorFile()
		{
			// LogDomain.Run replaces $DIR with the test folder.
			const string errorFile = "<FrameworkErrorLogFile><parameter name=\"logfile\" value=\"$DIR/errors.log\"/></FrameworkErrorLogFile>";
			string dir = LogDomain.Run(Section(errorFile), () =>
			{
				// Logging a null exception fails inside the library. By default the failure goes
				// to the error file and Log returns null instead of throwing.
				Assert.Null(Logger.Log(null, Shop.Order, Category.Error, (Exception)null));
			});
			Assert.Contains("ERROR: System.NullReferenceException", File.ReadAllText(Path.Combine(dir, "errors.log")));

			// With FrameworkAllowExceptions on, the failure is still written to the error file and
			// also reaches the caller as the same exception type.
			dir = LogDomain.Run(Section(errorFile + "<FrameworkAllowExceptions>true</FrameworkAllowExceptions>"), () =>
			{
				Assert.Throws<NullReferenceException>(() => Logger.Log(null, Shop.Order, Category.Error, (Exception)null));
			});
			Assert.Contains("ERROR: System.NullReferenceException", File.ReadAllText(Path.Combine(dir, "errors.log")));
		}
	}
}
