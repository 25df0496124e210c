/*
 * Models saml:Conditions in both directions: constructors build conditions for a new token or
 * parse them from XML, properties test validity against the local clock, and GetXml writes them
 * back. Times are held as local time; GetXml writes them as UTC text and the XML constructor
 * converts them back. DateTime.MinValue and MaxValue stand for an open lower or upper bound and
 * are left out of the XML.
 */
using System;
using System.Globalization;
using System.Xml;

using Microsoft.Web.Services3.Addressing;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Tokens;

using Minerex.Financial.Security.WebServices.Security.Token.TFSaml.Configuration;

namespace Minerex.Financial.Security.WebServices.Security.Token.TFSaml
{
    /// <summary>
    /// The saml:Conditions of a token: the time it is valid in, the service it is meant for (its
    /// audience) and whether it may be cached.
    /// </summary>
    public class SamlConditions
    {
        /// <summary>
        /// With these defaults the parameterless constructor gives conditions valid at every time,
        /// with no audience and caching allowed.
        /// </summary>
        private DateTime _notBefore = DateTime.MinValue;
        private DateTime _notOnOrAfter = DateTime.MaxValue;
        private AppliesTo _appliesTo;
        private bool _doNotCache;

        public SamlConditions()
        {
        }

        /// <summary>
        /// Valid from now for ttlInSeconds seconds.
        /// </summary>
        public SamlConditions(long ttlInSeconds)
            : this(null, DateTime.Now, DateTime.Now.AddSeconds(ttlInSeconds), false)
        {
        }

        /// <summary>
        /// Valid from now for the issuer's configured ttlInSeconds.
        /// </summary>
        public SamlConditions(AppliesTo appliesTo, bool doNotCache)
            : this(appliesTo, DateTime.Now, DateTime.Now.AddSeconds(SamlWebServicesConfiguration.SamlTokenIssuerConfiguration.TtlInSeconds), doNotCache)
        {
        }

        /// <summary>
        /// The order of the two times is not checked here; CheckValid does that separately.
        /// </summary>
        public SamlConditions(AppliesTo appliesTo, DateTime notBefore, DateTime notOnOrAfter, bool doNotCache)
        {
            _appliesTo = appliesTo;
            _notBefore = notBefore;
            _notOnOrAfter = notOnOrAfter;
            _doNotCache = doNotCache;
        }

        public SamlConditions(XmlElement element)
        {
            SamlUtilities.VerifySamlXmlElement(element, "element", SAMLConstants.ElementNames.Conditions);
            // A missing NotBefore or NotOnOrAfter attribute restores the open-bound default,
            // matching what GetXml leaves out.
            _notBefore = SamlUtilities.GetUTCDateTimeAttributeAsLocalTime(SAMLConstants.AttributeNames.NotBefore, element, DateTime.MinValue);
            _notOnOrAfter = SamlUtilities.GetUTCDateTimeAttributeAsLocalTime(SAMLConstants.AttributeNames.NotOnOrAfter, element, DateTime.MaxValue);
            // GetElementsByTagName searches all descendants, not just direct children; with
            // several Audience elements the last one wins, since only one AppliesTo is kept.
            foreach (XmlElement audience in element.GetElementsByTagName(SAMLConstants.ElementNames.Audience, SAMLConstants.NamespaceURI))
            {
                // The text is used untrimmed, and new Uri throws UriFormatException on text that
                // is not an absolute URI.
                _appliesTo = new AppliesTo(new Uri(audience.InnerText));
            }
            // The mere presence of any DoNotCacheCondition descendant sets the flag; its content
            // is not read.
            _doNotCache = element.GetElementsByTagName(SAMLConstants.ElementNames.DoNotCacheCondition, SAMLConstants.NamespaceURI).Count > 0;
        }

        public AppliesTo AppliesTo
        {
            get { return _appliesTo; }
        }

        public Uri AudienceUri
        {
            // Null when there is no audience.
            get { return _appliesTo == null ? null : _appliesTo.EndpointReference.Address.Value; }
        }

        public DateTime EffectiveTime
        {
            get { return _notBefore; }
        }

        public DateTime ExpirationTime
        {
            get { return _notOnOrAfter; }
        }

        public LifeTime LifeTime
        {
            get { return new LifeTime(_notBefore, _notOnOrAfter); }
        }

        public bool IsCurrent
        {
            // Each property reads the clock separately, e.g. bounds 10:00 and 10:05 make the
            // conditions current from 10:00 inclusive up to but not including 10:05.
            get { return _notBefore <= DateTime.Now && !IsExpired; }
        }

        public bool IsExpired
        {
            get { return DateTime.Now >= _notOnOrAfter; }
        }

        public void CheckValid()
        {
            // Equal times are rejected too, since they leave no instant of validity; expiry and
            // audience are not checked here.
            if (_notBefore >= _notOnOrAfter)
            {
                throw new SecurityFormatException("The SAML conditions end before they begin.");
            }
        }

        public XmlElement GetXml(XmlDocument document)
        {
            XmlElement conditions = SamlUtilities.CreateSamlElement(document, SAMLConstants.ElementNames.Conditions);
            // Open bounds are skipped, so parsing the output restores the same sentinel values.
            if (_notBefore != DateTime.MinValue)
            {
                conditions.SetAttribute(SAMLConstants.AttributeNames.NotBefore, ToUtcText(_notBefore));
            }
            if (_notOnOrAfter != DateTime.MaxValue)
            {
                conditions.SetAttribute(SAMLConstants.AttributeNames.NotOnOrAfter, ToUtcText(_notOnOrAfter));
            }
            if (_appliesTo != null)
            {
                XmlElement restriction = SamlUtilities.CreateSamlElement(document, SAMLConstants.ElementNames.AudienceRestrictionCondition);
                XmlElement audience = SamlUtilities.CreateSamlElement(document, SAMLConstants.ElementNames.Audience);
                // The audience is written as its absolute URI, the form the XML constructor parses
                // back.
                audience.InnerText = AudienceUri.AbsoluteUri;
                restriction.AppendChild(audience);
                conditions.AppendChild(restriction);
            }
            if (_doNotCache)
            {
                conditions.AppendChild(SamlUtilities.CreateSamlElement(document, SAMLConstants.ElementNames.DoNotCacheCondition));
            }
            return conditions;
        }

        private static string ToUtcText(DateTime time)
        {
            // Only whole seconds are written, so a time read back can be up to a second earlier,
            // e.g. 10:00:00.750 local time returns as 10:00:00; a value of unspecified kind is
            // treated as local by ToUniversalTime.
            return time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }
    }
}
