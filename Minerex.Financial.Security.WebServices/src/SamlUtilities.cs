/*
 * Gathers the helpers the SAML classes share: creating prefixed elements in the SAML namespace,
 * checking that a parsed element is the expected one, reading required and optional attributes
 * with UTC times returned as local time, building SecurityFormatException errors, and mapping an
 * StsPrincipal's identity to attributes of the principal namespace and back. The two principal
 * methods form a pair: each identity field becomes a single-valued attribute keyed by that
 * namespace and its name.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Xml;

using Minerex.Financial.Security.Principal;

using Microsoft.Web.Services3.Security;

namespace Minerex.Financial.Security.WebServices.Security.Token.TFSaml
{
    /// <summary>
    /// Reading and writing helpers for SAML 1.1 assertion XML.
    /// </summary>
    public static class SamlUtilities
    {
        /// <summary>
        /// Creates an element of the SAML assertion namespace with the "saml" prefix.
        /// </summary>
        public static XmlElement CreateSamlElement(XmlDocument document, string localName)
        {
            // The element is created unattached; callers append it where it belongs.
            return document.CreateElement(SAMLConstants.Prefix, localName, SAMLConstants.NamespaceURI);
        }

        public static void VerifySamlXmlElement(XmlElement element, string parameterName, string expectedLocalName)
        {
            if (element == null)
            {
                throw new ArgumentNullException(parameterName);
            }
            // Local name and namespace must both match, so a same-named element in another
            // namespace is rejected, whatever its prefix.
            if (element.LocalName != expectedLocalName || element.NamespaceURI != SAMLConstants.NamespaceURI)
            {
                // A wrong element is reported as a bad argument, not as a SAML format error.
                throw new ArgumentException(String.Format("Expected a SAML {0} element, found {1}.", expectedLocalName, element.Name), parameterName);
            }
        }

        public static string GetRequiredAttribute(string attributeName, XmlElement element)
        {
            // An attribute that is present but empty passes and yields an empty string.
            if (!element.HasAttribute(attributeName))
            {
                throw new SecurityFormatException(String.Format("The {0} element has no {1} attribute.", element.LocalName, attributeName));
            }
            return element.GetAttribute(attributeName);
        }

        /// <summary>
        /// Reads a time written as UTC ("yyyy-MM-ddTHH:mm:ssZ") and returns it as local time.
        /// </summary>
        public static DateTime GetRequiredUTCDateTimeAttributeAsLocalTime(string attributeName, XmlElement element)
        {
            // Local mode converts a value ending in Z to local time; text that is not a valid
            // xs:dateTime makes XmlConvert throw FormatException.
            return XmlConvert.ToDateTime(GetRequiredAttribute(attributeName, element), XmlDateTimeSerializationMode.Local);
        }

        public static DateTime GetUTCDateTimeAttributeAsLocalTime(string attributeName, XmlElement element, DateTime defaultValue)
        {
            // Only absence gives the default; a present but malformed value still throws.
            return element.HasAttribute(attributeName) ? GetRequiredUTCDateTimeAttributeAsLocalTime(attributeName, element) : defaultValue;
        }

        public static Exception ElementMissing(string elementName, XmlElement parent)
        {
            return new SecurityFormatException(String.Format("The {0} element has no {1} element.", parent.LocalName, elementName));
        }

        public static Exception UnsupportedXmlElement(XmlElement element)
        {
            return new SecurityFormatException(String.Format("The {0} element is not supported here.", element.Name));
        }

        /// <summary>
        /// The principal's identity as attributes of the principal namespace; a principal that is
        /// not an StsPrincipal (null) gives none.
        /// </summary>
        public static SamlAttributeCollection GetSamlAttributesFromTFPrincipal(StsPrincipal principal)
        {
            SamlAttributeCollection attributes = new SamlAttributeCollection();
            // No principal gives an empty collection rather than null.
            if (principal == null)
            {
                return attributes;
            }

            StsIdentity identity = principal.Identity;
            // A null field adds no attribute, so the reverse mapping later reads it back as null.
            AddIdentityAttribute(attributes, SAMLConstants.SamlAttributeNames.TfIdentity.Name, identity.Name);
            AddIdentityAttribute(attributes, SAMLConstants.SamlAttributeNames.TfIdentity.AuthenticationType, identity.AuthenticationType);
            AddIdentityAttribute(attributes, SAMLConstants.SamlAttributeNames.TfIdentity.Token, identity.Token);
            // SubId is written only when flagged, even if it holds a value.
            if (identity.SubIdSpecified)
            {
                AddIdentityAttribute(attributes, SAMLConstants.SamlAttributeNames.TfIdentity.SubId, identity.SubId);
            }
            // The expiry is always written, even if it was never set, and in UTC form.
            AddIdentityAttribute(attributes, SAMLConstants.SamlAttributeNames.TfIdentity.ExpiryTimeStamp,
                XmlConvert.ToString(identity.ExpiryDateTime, XmlDateTimeSerializationMode.Utc));
            return attributes;
        }

        /// <summary>
        /// Rebuilds the principal from the attributes that GetSamlAttributesFromTFPrincipal writes.
        /// </summary>
        public static IPrincipal GetTFPrincipalFromSamlAttributes(ReadOnlySamlAttributeCollection attributes)
        {
            StsIdentity identity = new StsIdentity();
            identity.Name = GetIdentityAttribute(attributes, SAMLConstants.SamlAttributeNames.TfIdentity.Name);
            identity.AuthenticationType = GetIdentityAttribute(attributes, SAMLConstants.SamlAttributeNames.TfIdentity.AuthenticationType);
            identity.Token = GetIdentityAttribute(attributes, SAMLConstants.SamlAttributeNames.TfIdentity.Token);
            // SubIdSpecified is rebuilt from the attribute's presence, e.g. a flagged identity
            // with a null SubId wrote nothing and so returns unflagged.
            identity.SubId = GetIdentityAttribute(attributes, SAMLConstants.SamlAttributeNames.TfIdentity.SubId);
            identity.SubIdSpecified = identity.SubId != null;
            string expiry = GetIdentityAttribute(attributes, SAMLConstants.SamlAttributeNames.TfIdentity.ExpiryTimeStamp);
            // Without the attribute ExpiryDateTime keeps its default value.
            if (expiry != null)
            {
                // Unlike the condition times, which are turned into local time, the expiry comes
                // back as UTC.
                identity.ExpiryDateTime = XmlConvert.ToDateTime(expiry, XmlDateTimeSerializationMode.Utc);
            }
            return new StsPrincipal(identity);
        }

        private static void AddIdentityAttribute(SamlAttributeCollection attributes, string name, string value)
        {
            if (value != null)
            {
                attributes.Add(new SamlAttribute(name, SAMLConstants.SamlAttributeUris.TfIdentity.PrincipalNamespace, new List<string> { value }));
            }
        }

        private static string GetIdentityAttribute(ReadOnlySamlAttributeCollection attributes, string name)
        {
            // The key is built as namespace + "#" + name, the same form
            // SamlAttributeCollection.Add uses; an absent key yields null.
            SamlAttribute attribute = attributes[SAMLConstants.SamlAttributeUris.TfIdentity.PrincipalNamespace + "#" + name];
            // Only the first value is used; any further values are ignored.
            return attribute == null ? null : attribute.AttributeValue[0];
        }
    }

    internal static class Utility
    {
        /// <summary>
        /// The element's text, with surrounding white space removed when trim is set.
        /// </summary>
        internal static string GetNodeText(XmlElement element, bool trim)
        {
            // InnerText joins the text of all descendants; Trim removes white space only at both
            // ends.
            return trim ? element.InnerText.Trim() : element.InnerText;
        }
    }
}
