using System;
using System.IO;
using System.Linq;

namespace Minerex.Tests
{
	/// <summary>
	/// Runs logging code in an application domain of its own, configured by a generated app.config,
	/// as an application would start the library. Each test gets a fresh folder for its files.
	/// </summary>
	internal static class LogDomain
	{
		internal const string SectionName = "Minerex.Financial.Core.Logging.ConfigurationSettings";

		/// <summary>
		/// Writes an app.config with the given logging section body (and any other elements),
		/// then runs the static method in a new domain whose data slot "dir" holds the folder.
		/// </summary>
		internal static string Run(string sectionBody, CrossAppDomainDelegate action, string otherConfig = "")
		{
			string dir = Path.Combine(Path.GetTempPath(), "minerex-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string config = Path.Combine(dir, "app.config");
			File.WriteAllText(config, string.Format(
				"<?xml version=\"1.0\"?><configuration><configSections><section name=\"{0}\" type=\"Minerex.Financial.Core.Logging.LogConfigurationHandler, Minerex.Financial.Core.Logging\"/></configSections>"
				+ "<{0}>{1}</{0}>{2}</configuration>", SectionName, sectionBody.Replace("$DIR", dir), otherConfig.Replace("$DIR", dir)));

			AppDomain domain;
			// Mono can fail when tests running in parallel create their first domains at once.
			lock (typeof(LogDomain))
			{
				domain = AppDomain.CreateDomain(dir, null, new AppDomainSetup
				{
					ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
					ConfigurationFile = config
				});
			}
			try
			{
				domain.SetData("dir", dir);
				domain.DoCallBack(action);
				lastError = (string)domain.GetData("error");
			}
			finally
			{
				AppDomain.Unload(domain);
			}
			return dir;
		}

		/// <summary>
		/// What the last domain left in its data slot "error".
		/// </summary>
		internal static string LastError { get { return lastError; } }

		[ThreadStatic]
		private static string lastError;

		internal static string Dir
		{
			get { return (string)AppDomain.CurrentDomain.GetData("dir"); }
		}

		internal static string FlatSink(string name, string extra = "")
		{
			return string.Format("<LogSink type=\"FlatFile\"><parameter name=\"SinkName\" value=\"{0}\"/><parameter name=\"logfile\" value=\"$DIR/{0}.log\"/>{1}</LogSink>", name, extra);
		}

		internal static string[] Lines(string dir, string file)
		{
			return File.ReadAllLines(Path.Combine(dir, file));
		}
	}
}
