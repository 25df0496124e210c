/*
 * Declares the samlWebServices configuration section with one optional samlTokenIssuer element,
 * and a static accessor that reads it through ConfigurationManager.
 */
using System.Configuration;

namespace Minerex.Financial.Security.WebServices.Security.Token.TFSaml.Configuration
{
    /// <summary>
    /// The samlWebServices section of the application's configuration; it holds the
    /// samlTokenIssuer element. Without the section the issuer's defaults apply.
    /// </summary>
    public class SamlWebServicesConfiguration : ConfigurationSection
    {
        public const string SectionName = "samlWebServices";

        /// <summary>
        /// Neither a default value nor the Required option is given, so the element may be left out
        /// of configuration.
        /// </summary>
        ConfigurationProperty _samlTokenIssuer = new ConfigurationProperty(
            "samlTokenIssuer", typeof(SamlTokenIssuerConfiguration), null,
            ConfigurationPropertyOptions.None
        );

        ConfigurationPropertyCollection _properties = new ConfigurationPropertyCollection();

        public SamlWebServicesConfiguration()
        {
            // The framework learns the section's properties only from this collection, returned by
            // the Properties override below.
            this._properties.Add(this._samlTokenIssuer);
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get { return this._properties; }
        }

        public static SamlTokenIssuerConfiguration SamlTokenIssuerConfiguration
        {
            get
            {
                // Without the section, an unconfigured instance is used, so the indexer still
                // returns an issuer element instead of the cast failing on null.
                SamlWebServicesConfiguration section =
                    (SamlWebServicesConfiguration)ConfigurationManager.GetSection(SectionName) ?? new SamlWebServicesConfiguration();
                return (SamlTokenIssuerConfiguration)section[section._samlTokenIssuer];
            }
        }
    }
}
