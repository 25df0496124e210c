// Part of the stand-in for Microsoft WSE 3.0 (Microsoft.Web.Services3); see SecurityToken.cs.
using System;
using System.Configuration;
using System.Xml;

namespace Microsoft.Web.Services3.Configuration
{
	/// <summary>
	/// Handler of the microsoft.web.services3 section: it hands the section's XML to the host,
	/// which reads its token managers from it.
	/// </summary>
	public class WebServicesConfiguration : IConfigurationSectionHandler
	{
		private static readonly SecurityConfiguration security = new SecurityConfiguration();

		public static SecurityConfiguration SecurityConfiguration
		{
			get { return security; }
		}

		public object Create(object parent, object configContext, XmlNode section)
		{
			return section;
		}
	}

	public class SecurityConfiguration
	{
		/// <summary>
		/// The clock skew allowed between the parties: five minutes.
		/// </summary>
		public TimeSpan TimeToleranceInSeconds
		{
			get { return TimeSpan.FromSeconds(300); }
		}
	}
}
