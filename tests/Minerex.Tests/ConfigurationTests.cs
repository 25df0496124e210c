/*
 * Tests how the logging configuration section is read. Each test passes LogDomain.Run a section
 * body, with $DIR standing for LogDomain.Dir, and an action that runs against it. The fact builds
 * one section that sets every default and three sinks of different types. It then checks the
 * parsed settings, the sink types, the event-code distribution and the filters. The theory feeds
 * three invalid sections and expects the first touch of Logger.IsInit to throw. The text of that
 * exception must contain the given message.
 */
using System;
using System.Collections;
using System.Configuration;
using Minerex.Financial.Core.Logging;
using Xunit;

namespace Minerex.Tests
{
	public class ConfigurationTests
	{
		[Fact]
		public void SettingsAndSinksComeFromAppConfig()
		{
			LogDomain.Run(
				"<LogSinks>"
				+ LogDomain.FlatSink("flat", "<parameter name=\"maxlogFilesize\" value=\"4096\"/><SinkCategoryFilter>Error|Warning</SinkCategoryFilter>"
					+ "<MessageFilters><FilterGroup><GroupCategoryFilter>TraceLow</GroupCategoryFilter><EventCodeList><eventcode>Shop.*</eventcode></EventCodeList>"
					+ "<PropertyFilter><property>user</property><value valueToMatch=\"adm\" matchType=\"Contains\"/></PropertyFilter></FilterGroup></MessageFilters>")
				+ "<LogSink type=\"XmlFile\"><parameter name=\"SinkName\" value=\"xml\"/><parameter name=\"logfile\" value=\"$DIR/xml.log\"/></LogSink>"
				+ "<LogSink type=\"LoggingBlock\"><parameter name=\"SinkName\" value=\"block\"/><parameter name=\"defaultcategory\" value=\"General\"/></LogSink>"
				+ "</LogSinks><LogDefaults><VerboseLevel>High</VerboseLevel><SynchronousMode>true</SynchronousMode><PreQueueFilter>true</PreQueueFilter>"
				+ "<MaxLogQueueSize>50</MaxLogQueueSize><FrameworkAllowExceptions>true</FrameworkAllowExceptions><AsyncModeTeminationTimeout>1000</AsyncModeTeminationTimeout>"
				+ "<FrameworkErrorLogFile><parameter name=\"logfile\" value=\"$DIR/errors.log\"/></FrameworkErrorLogFile>"
				+ "<EventCodeDistributionList><EventCodeDistribution><eventcode>Shop.Order</eventcode><SinkName>\"xml\"</SinkName></EventCodeDistribution>"
				+ "<EventCodeDistribution><eventcode>Shop.Refund</eventcode><NullSink/></EventCodeDistribution></EventCodeDistributionList>"
				+ "<DynamicFilterUpdateFile>$DIR/filters.xml</DynamicFilterUpdateFile><AlwaysLogThreadID>true</AlwaysLogThreadID>"
				+ "<ProcessProperties><property name=\"region\" value=\"north\"/></ProcessProperties><ConditionalClearContext>false</ConditionalClearContext></LogDefaults>",
				() =>
				{
					// The section handler returns a LogConfigSettings for this section, so the
					// cast gives typed access to every value set in the XML above.
					LogConfigSettings settings = (LogConfigSettings)ConfigurationManager.GetSection(LogDomain.SectionName);
					Assert.Equal(VerboseLevel.High, settings.LogVerboseLevel);
					// SynchronousMode, PreQueueFilter, FrameworkAllowExceptions and
					// AlwaysLogThreadID were all set to true, so one combined check covers them.
					Assert.True(settings.SynchronousLogging && settings.PreQueueFilter && settings.AllowExceptions && settings.AlwaysLogThreadID);
					Assert.False(settings.ConditionalClearContext);
					Assert.Equal(50, settings.MaxLogQueueSize);
					// The configuration element is spelled AsyncModeTeminationTimeout, and its
					// 1000 arrives here as AsyncModeTermTimeout.
					Assert.Equal(1000, settings.AsyncModeTermTimeout);
					Assert.NotNull(settings.ErrorLogFile);
					// The $DIR in "$DIR/filters.xml" must come back replaced by LogDomain.Dir, so
					// the setting reads as that directory plus "/filters.xml".
					Assert.Equal(LogDomain.Dir + "/filters.xml", settings.DynamicFilterUpdateFile);
					Assert.Equal("north", settings.ProcessProperties["region"]);

					// The type attributes map to sink classes: FlatFile gives FlatFileSink,
					// XmlFile gives NativeFileSink and LoggingBlock gives LoggingBlockSink.
					Assert.IsType<FlatFileSink>(settings.ConfiguredSinks["flat"]);
					Assert.IsType<NativeFileSink>(settings.ConfiguredSinks["xml"]);
					Assert.IsType<LoggingBlockSink>(settings.ConfiguredSinks["block"]);
					// The distribution entry names its sink as "xml" with the quotes inside the
					// element. It must still resolve to the very object configured under xml, not
					// to a copy.
					Assert.Same(settings.ConfiguredSinks["xml"], ((ArrayList)settings.DistributionMap["Shop.Order"])[0]);
					// A distribution with NullSink maps its event code to an empty list, not to a
					// missing entry.
					Assert.Empty((ArrayList)settings.DistributionMap["Shop.Refund"]);

					SinkFilterManager filters = ((LogSink)settings.ConfiguredSinks["flat"]).FilterManager;
					// The text "Error|Warning" is parsed into the bitwise OR of both category
					// flags.
					Assert.Equal((uint)(Category.Error | Category.Warning), filters.SinkCategoryFilter.FilterValue);
					FilterGroup group = (FilterGroup)filters.FilterGroups[0];
					// Filter groups read from the configuration are expected to be permanent.
					Assert.True(group.IsPermanent);
					Assert.Equal((uint)Category.TraceLow, group.GroupCategoryFilter.FilterValue);
					MultiListDictionary properties = new MultiListDictionary();
					properties.Add("user", "sysadmin");
					// This passes on all counts: "Shop.*" matches "Shop.Order", the category is
					// TraceLow, and "sysadmin" contains "adm" under the Contains match type.
					Assert.True(group.IsMatch("Shop.Order", Category.TraceLow, properties));
					// Only the event code differs from the case above, so "Bank.Order" failing the
					// "Shop.*" pattern is enough to reject it.
					Assert.False(group.IsMatch("Bank.Order", Category.TraceLow, properties));
					// The xml sink sets no SinkCategoryFilter, so this fixes the value a sink gets
					// by default.
					Assert.Equal((uint)0xFC, ((LogSink)settings.ConfiguredSinks["xml"]).FilterManager.SinkCategoryFilter.FilterValue);
				});
		}

		/// <summary>
		/// Each case pairs a bad section with the text its error must contain: a file sink with no
		/// logfile, a distribution to a sink name that is not configured, and a distribution that
		/// gives both SinkName and NullSink.
		/// </summary>
		[Theory]
		[InlineData("<LogSinks><LogSink type=\"FlatFile\"><parameter name=\"SinkName\" value=\"main\"/></LogSink></LogSinks>",
			"A path for the log file must be specified in a file sink")]
		[InlineData("<LogSinks>" + "<LogSink type=\"FlatFile\"><parameter name=\"SinkName\" value=\"main\"/><parameter name=\"logfile\" value=\"$DIR/main.log\"/></LogSink>"
			+ "</LogSinks><LogDefaults><EventCodeDistributionList><EventCodeDistribution><eventcode>Shop.Order</eventcode><SinkName>other</SinkName>"
			+ "</EventCodeDistribution></EventCodeDistributionList></LogDefaults>",
			"The sink specified in the EventCodeDistribution configuration does not exist: other")]
		[InlineData("<LogSinks>" + "<LogSink type=\"FlatFile\"><parameter name=\"SinkName\" value=\"main\"/><parameter name=\"logfile\" value=\"$DIR/main.log\"/></LogSink>"
			+ "</LogSinks><LogDefaults><EventCodeDistributionList><EventCodeDistribution><eventcode>Shop.Order</eventcode><SinkName>main</SinkName><NullSink/>"
			+ "</EventCodeDistribution></EventCodeDistributionList></LogDefaults>",
			"The following configuration elements are mutually exclusive in a EventCodeDistribution configuration - SinkName and NullSink")]
		public void BadConfigurationFailsWithItsMessage(string section, string message)
		{
			string dir = LogDomain.Run(section, () =>
			{
				// Reading Logger.IsInit is enough to make the bad section surface as an exception.
				// ThrowsAny accepts any exception type, including one that wraps the configuration
				// error.
				Exception error = Assert.ThrowsAny<Exception>(() => Logger.IsInit);
				// ToString keeps the inner exceptions' messages as well, so the expected text is
				// found even when it sits below a wrapper.
				AppDomain.CurrentDomain.SetData("error", error.ToString());
			});
			// Contains checks only for a substring, so stack traces and wrapper messages around
			// the expected text do not matter.
			Assert.Contains(message, LogDomain.LastError);
		}
	}
}
