using System;
using System.Linq;
using Minerex.Financial.Core.Logging;
using Xunit;

namespace Minerex.Tests
{
	public enum Shop { Order, Payment }

	public class FlatFileTests
	{
		[Fact]
		public void EventsAreWrittenWithTheirProperties()
		{
			string dir = LogDomain.Run(
				"<LogSinks>" + LogDomain.FlatSink("main") + "</LogSinks><LogDefaults><SynchronousMode>true</SynchronousMode></LogDefaults>",
				() =>
				{
					ILogContext ctx = ContextBuilder.Add(null, "user", "alice");
					ILogContext order = Logger.Log(ctx, Shop.Order, Category.Info, "amount", 12);
					Logger.EndTimeSpan(order);
					Logger.EndLogging();
				});
			string text = string.Join("\n", LogDomain.Lines(dir, "main.log"));
			Assert.Contains("Info:", text);
			Assert.Contains("Shop.Order", text);
			Assert.Contains("    user=alice", text);
			Assert.Contains("    amount=12", text);
			Assert.Contains("EndMsg:Shop.Order", text);
		}
	}
}
