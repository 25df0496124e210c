using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Security.Cryptography.Xml;
using System.Security.Principal;
using System.Xml;

using Minerex.Financial.Security.Principal;
using Minerex.Financial.Security.WebServices.Security.Token.TF;
using Minerex.Financial.Security.WebServices.Security.Token.TFSaml.Configuration;

using Microsoft.Web.Services3;
using Microsoft.Web.Services3.Design;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Cryptography;
using Microsoft.Web.Services3.Security.Tokens;
using Microsoft.Web.Services3.Xml;

namespace Minerex.Financial.Security.WebServices.Security.Token.TFSaml
{
    /// <summary>
    /// Provide mechanisms for managing T.F. Security (SAML) tokens.
    /// </summary>
    public class SamlTokenManager : IssuedTokenManager
    {

        /// <summary>
        /// Initializes a new instance of the SamlTokenManager class.
        /// </summary>
        public SamlTokenManager()
        {
            // Without configuration the cache holds at most 2048 tokens.
            this._cacheLimit = 2048;
        }

        /// <summary>
        /// Initializes a new instance of the SamlTokenManager class using the supplied parameters.
        /// </summary>
        /// <param name="configData">A System.Xml.XmlNode containing a security token manager configuration element.</param>
        public SamlTokenManager(XmlNodeList configData)
        {
            this._cacheLimit = 2048;

            // A null or empty list keeps the defaults; unknown child elements are ignored without
            // error.
            if ((configData != null) && (configData.Count > 0))
            {
                foreach (XmlNode node in configData)
                {
                    if (node is XmlElement)
                    {
                        XmlElement element = node as XmlElement;

                        switch (element.LocalName)
                        {
                            case "keyAlgorithm":
                                {
                                    string name = element.GetAttribute("name");

                                    // GetAttribute returns an empty string for a missing
                                    // attribute, so an absent name and an empty name are both
                                    // rejected.
                                    if ((name == null) || (name.Length == 0))
                                    {
                                        throw new ConfigurationErrorsException(
                                            String.Format(Properties.Resources.InvalidAttributeParent,
                                                element.LocalName, "name"),
                                                element
                                            );
                                    }

                                    this.DefaultKeyAlgorithm = name;
                                    break;
                                }
                            case "cacheLimit":
                                {
                                    // Counts cacheLimit siblings under the parent, so a second
                                    // cacheLimit element is an error even though the first one
                                    // alone would be accepted.
                                    if (((XmlElement)element.ParentNode).
                                                GetElementsByTagName("cacheLimit").Count > 1)
                                    {
                                        throw new ConfigurationErrorsException(
                                            String.Format(Properties.Resources.InvalidElementChildsQuantity,
                                             element.ParentNode.LocalName, element.LocalName),
                                            element
                                        );
                                    }

                                    // Non-numeric text throws FormatException from Convert, not a
                                    // configuration error; parsing uses the current culture.
                                    this._cacheLimit = Convert.ToInt32(Utility.GetNodeText(element, true), CultureInfo.CurrentCulture);

                                    // Zero and negative limits are rejected, so the MRU cache
                                    // always gets a positive capacity.
                                    if (this._cacheLimit <= 0)
                                    {
                                        throw new ConfigurationErrorsException(String.Format(
                                            Properties.Resources.PositiveValue,
                                            element.LocalName, this._cacheLimit), element
                                        );
                                    }

                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the SAML token type represented by this instance
        /// </summary>
        /// <value>URN for the SAML token type</value>
        public override string TokenType
        {
            get
            {
                return WSTrustSaml.TokenTypes.SAMLAssertion;
            }
        }

        /// <summary>
        ///   The token cache that is used to store and retrieve issued tokens.
        /// </summary>
        protected virtual ISecurityTokenCache TokenCache
        {
            get
            {
                // Double-checked creation: the cache is built lazily with the limit in force at
                // first use, and only one instance is created across threads.
                if (null == this._cache)
                {
                    lock (this._lock)
                    {
                        if (null == this._cache)
                        {
                            this._cache = new MRUSecurityTokenCache(this._cacheLimit);
                        }
                    }
                }

                return this._cache;
            }
        }

        /// <summary>
        /// Cache the supplied issued token.
        /// </summary>
        /// <param name="token">The token to cache.</param>
        public override void CacheSecurityToken(SecurityToken token)
        {
            TFSamlToken samlToken = token as TFSamlToken;

            if (null != samlToken)
            {
                // Runs the TokenCache getter, which creates the cache if it does not exist yet.
                this.EnsureCache();

                // Only TFSamlToken instances are cached, keyed by token Id; any other token type
                // is silently skipped.
                this.TokenCache.Add(samlToken.Id, samlToken);
            }
        }

        /// <summary>
        /// Create instances of any custom attributes that should be included in the SAML token.
        /// </summary>
        /// <param name="proofKey">The key algorithm for the requester's proof key.</param>
        /// <param name="baseToken">
        /// The security token that was presented to the STS as proof of the
        /// request's identity.
        /// </param>
        /// <param name="appliesTo">Information about the request as given to us by the service provider.</param>
        /// <param name="signingToken">
        /// The STS security token that will be used to sign this SAML token.
        /// This could provide context for some attributes as well.
        /// </param>
        /// <returns>
        /// A list of zero or more T.F. (SAML) Attributes that should be added to the SAML token.
        /// </returns>
        public virtual SamlAttributeCollection GetSamlAttributes(
            KeyAlgorithm proofKey,
            SecurityToken baseToken,
            AppliesTo appliesTo,
            SecurityToken signingToken)
        {
            if (baseToken == null)
                throw new ArgumentNullException("baseToken");

            // Get the principal
            IPrincipal principal = baseToken.Principal;

            // A fresh collection is filled from the principal, then, when a provider is
            // configured, from the target entitlements and then the blocked entitlements, in that
            // order.
            SamlAttributeCollection attribs = new SamlAttributeCollection();

            // The principal is cast with as, so a principal that is not an StsPrincipal is passed
            // in as null.
            SamlAttributeCollection samlAttribs = SamlUtilities.GetSamlAttributesFromTFPrincipal(principal as StsPrincipal);

            foreach (System.Collections.DictionaryEntry entry in samlAttribs)
            {
                attribs.Add(entry.Value as SamlAttribute);
            }

            // Provider attributes are added only for a non-anonymous AppliesTo address.
            if (appliesTo != null && ! appliesTo.EndpointReference.IsAnonymousAddress)
            {
                string appliesToValue = (appliesTo.EndpointReference.Address as OpenAttributeUriElement).Value.AbsoluteUri;
                // The appSettings key is the absolute URI of the AppliesTo address, and its value
                // is an assembly-qualified type name implementing ISamlAttributeProvider.
                string providerType = ConfigurationManager.AppSettings[appliesToValue];

                //no attribute provider configured
                if (providerType == null)
                    return attribs;


                // A type name that cannot be resolved gives null here, and CreateInstance then
                // throws.
                Type type = Type.GetType(providerType);

                ISamlAttributeProvider provider = (ISamlAttributeProvider)Activator.CreateInstance(type);

                // A null result from the provider just adds nothing for that entitlement type.
                SamlAttributeCollection additionalTargetEntitlements = provider.GetSamlAttributes(appliesTo, principal, EntitlementType.Target);
                if (additionalTargetEntitlements != null)
                {
                    foreach (System.Collections.DictionaryEntry entry in additionalTargetEntitlements)
                    {
                        attribs.Add(entry.Value as SamlAttribute);
                    }

                }

                SamlAttributeCollection additionalBlockedEntitlements = provider.GetSamlAttributes(appliesTo, principal, EntitlementType.Blocked);
                if (additionalBlockedEntitlements != null)
                {
                    foreach (System.Collections.DictionaryEntry entry in additionalBlockedEntitlements)
                    {
                        attribs.Add(entry.Value as SamlAttribute);
                    }
                }
            }

            return attribs;
        }

        /// <summary>
        ///   Build the subject locality for this token.
        /// </summary>
        /// <returns>
        ///   A SamlSubjectLocality and null if no subject locality needs to be specified.
        /// </returns>
        public virtual SamlSubjectLocality GetSamlSubjectLocality()
        {
            string hostName = Dns.GetHostName();
            IPHostEntry ipHostInfo = Dns.GetHostEntry(hostName);
            // Uses the first address the host resolves to; which address comes first depends on
            // DNS ordering.
            IPAddress ipAddress = ipHostInfo.AddressList[0];
            SamlSubjectLocality samlSubjectLocality = new SamlSubjectLocality(ipAddress.ToString(), hostName);
            return samlSubjectLocality;
        }

        /// <summary>
        ///   Factory method to create conditions for token.
        /// </summary>
        /// <param name="key">The key algorithm for the requester's proof key.</param>
        /// <param name="rst">The security request message the STS received (to be examined for context)</param>
        /// <param name="baseToken">
        ///   The baseToken provided by the original caller to
        ///   the STS in order to request an issued token.
        /// </param>
        /// <returns>The conditions that apply to the usage of this SAML token.</returns>
        public virtual SamlConditions GetSamlConditions(KeyAlgorithm key, RequestSecurityToken rst, SecurityToken baseToken)
        {
            // The username path uses the principal's expiry, converted to local time, and a start
            // time of now.
            if (baseToken is UsernameToken)
            {
                UsernameToken keyToken = baseToken as UsernameToken;

                StsPrincipal stsPrincipal = keyToken.Principal as StsPrincipal;


                // Assumes the username token's principal is an StsPrincipal; otherwise this
                // dereferences null.
                DateTime expDate = stsPrincipal.Identity.ExpiryDateTime.ToLocalTime();

                return new SamlConditions(rst.AppliesTo,
                    DateTime.Now,
                    expDate,
                    !SamlWebServicesConfiguration.SamlTokenIssuerConfiguration.AllowCachingToken);
            }

            if (baseToken is TFSamlToken)
            {
                // Reuses the incoming SAML token's conditions unchanged, so a re-issued token
                // keeps the original validity window.
                return (baseToken as TFSamlToken).Conditions;
            }

            if (baseToken is TFSecurityToken)
            {
                TFSecurityToken tfToken = baseToken as TFSecurityToken;

                // Copies the TF token's own lifetime window.
                return new SamlConditions(rst.AppliesTo,
                    tfToken.LifeTime.Created,
                    tfToken.LifeTime.Expires,
                    !SamlWebServicesConfiguration.SamlTokenIssuerConfiguration.AllowCachingToken);

            }
            else
                return new SamlConditions(rst.AppliesTo, !SamlWebServicesConfiguration.SamlTokenIssuerConfiguration.AllowCachingToken);

        }

        /// <summary>
        ///   Factory method to create the SamlNameIdentifier based on the passed information.
        /// </summary>
        /// <param name="key">The key algorithm for the requester's proof key.</param>
        /// <param name="baseToken">
        ///   The baseToken provided by the original caller to
        ///   the STS in order to request an issued token.
        /// </param>
        /// <returns>The samlNameIdentifier.</returns>
        public virtual SamlNameIdentifier GetSamlNameIdentifier(KeyAlgorithm key, SecurityToken baseToken)
        {
            return new SamlNameIdentifier(baseToken);
        }

        /// <summary>
        ///   Return the URN of the method by which the base token's holder was authenticated.
        /// </summary>
        /// <param name="key">The key algorithm for the requester's proof key.</param>
        /// <param name="baseToken">
        ///   The baseToken provided by the original caller to
        ///   the STS in order to request an issued token.
        /// </param>
        /// <returns>The authentication method URN: password for a username token, the SAML token's own
        /// method for a SAML token, otherwise unspecified.</returns>
        public virtual string GetSamlAuthenticationMethod(KeyAlgorithm key, SecurityToken baseToken)
        {
            if (baseToken is UsernameToken)
                return SAMLConstants.Uris.AuthenticationMethodPassword;

            if (baseToken is TFSamlToken)
                return (baseToken as TFSamlToken).AuthenticationMethod;

            return SAMLConstants.Uris.AuthenticationMethodUnspecified;
        }

        /// <summary>
        ///   Return a new SamlSubject based on the supplied input token.
        /// </summary>
        /// <param name="key">
        ///   The key algorithm from the entity requesting a token (this Subject
        ///   information will correspond to a given KeyValue, etc.)
        /// </param>
        /// <param name="baseToken">
        ///   The baseToken provided by the original caller to
        ///   the STS in order to request an issued token
        ///   (this Subject can be derived or filled from this token, or from the supplied username/password).
        /// </param>
        /// <returns>The SamlSubject subclass instance representing the subject for this token.</returns>
        public virtual SamlSubject GetSamlSubject(KeyAlgorithm key, SecurityToken baseToken)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            // Create and return the NameIdentifier
            SamlNameIdentifier nameIden = this.GetSamlNameIdentifier(key, baseToken);
            // Always uses the holder-of-key confirmation bound to the requester's proof key.
            return new SamlSubject(SAMLConstants.Uris.ConfirmationMethodHolderOfKey, nameIden, key);
        }

        /// <summary>
        /// Create the IPrincipal based on a SAML token
        /// </summary>
        /// <param name="token">Saml token from which to extract the IPrincipal</param>
        /// <returns>the IPrincipal</returns>
        public virtual IPrincipal GetSamlPrincipal(TFSamlToken token)
        {
            //get the SUBID from the name identifier
            if (token.Subject.NameIdentifier.Format == "http://schemas.minerex.com/20070607/SAML/Subject/SubId")
            {
                StsIdentity identity = new StsIdentity();

                // Takes the first value of the Token attribute; throws if that attribute is
                // missing or has no values.
                identity.Token =
                    (token.Attributes[SAMLConstants.SamlAttributeUris.TfIdentity.PrincipalNamespace + "#" + SAMLConstants.SamlAttributeNames.TfIdentity.Token])
                            .AttributeValue[0];

                identity.SubId = token.Subject.NameIdentifier.Value;

                identity.SubIdSpecified = true;


                // The identity expires together with the SAML token.
                identity.ExpiryDateTime = token.ExpirationTime;

                identity.AuthenticationType = "http://schemas.minerex.com/20070607/SAML/Subject/SubId";
                identity.Name = identity.SubId;

                return new StsPrincipal(identity);

            }
            else
            {
                // A token without a name identifier value is rejected as an invalid request before
                // its attributes are read.
                if (token.NameIdentifierValue == null)
                {
                    throw new TrustFault(
                        "The request is invalid or malformed",
                        TrustFault.InvalidRequestCode,
                        new Exception(
                            Properties.Resources.SamlNameIdentifierInvalidValue)
                        );
                }

                return SamlUtilities.GetTFPrincipalFromSamlAttributes(token.Attributes);
            }
        }

        /// <summary>
        ///   Return the URN signifying the profile of SAML subject confirmation being used.
        /// </summary>
        /// <param name="key">
        ///   The key algorithm from the entity requesting a token (this Subject
        ///   information will correspond to a given KeyValue, etc.)
        /// </param>
        /// <param name="rst">The security request message the STS received (to be examined for context)</param>
        /// <returns>The URN for the profile being used.</returns>
        public virtual string GetSamlTokenProfile(KeyAlgorithm key, RequestSecurityToken rst)
        {
            return "microsoft:SAML:1:1";
        }

        /// <summary>
        /// Factory method to create the TF SamlNameIdentifier based on the supplied XmlElement.
        /// </summary>
        /// <param name="element">The xml element.</param>
        /// <returns>The new name identifier.</returns>
        public virtual SamlNameIdentifier LoadNameIdentifierXml(XmlElement element)
        {
            return new SamlNameIdentifier(element);
        }

        /// <summary>
        /// Factory method to create TF SamlAttributes based on the supplied XmlElement.
        /// </summary>
        /// <param name="element">The XmlElement from which to construct the attribute.</param>
        /// <returns>The SamlAttribute instance that represents the XmlElement.</returns>
        public virtual SamlAttribute LoadSamlAttributeXml(XmlElement element)
        {
            string attributeName;
            string attributeNamespace;
            List<String> values = new List<String>();

            // Pull out information about this attribute
            attributeName = SamlUtilities.GetRequiredAttribute("AttributeName", element);
            attributeNamespace = SamlUtilities.GetRequiredAttribute("AttributeNamespace", element);

            // Loop through the child elements and collect the attribute values
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement)
                {
                    // Only SAML AttributeValue children are accepted; any other element child
                    // throws, while text and comment nodes are skipped.
                    if ((node.LocalName == SAMLConstants.ElementNames.AttributeValue) &&
                        (node.NamespaceURI == SAMLConstants.NamespaceURI))
                    {
                        // This is a valid attribute value
                        values.Add(node.InnerText);
                    }
                    else
                    {
                        throw SamlUtilities.UnsupportedXmlElement(node as XmlElement);
                    }
                }
            }

            // At least one attribute value is required
            if (values.Count == 0)
            {
                throw new SecurityFormatException(
                    String.Format(Properties.Resources.AttributeXmlError,
                    attributeName, attributeNamespace
                    )
                );
            }

            // The federation group attribute is mapped to SamlGroupAttribute and keeps only its
            // first value; any further values are dropped.
            if ((attributeName == "group") &&
                attributeNamespace == "http://schemas.xmlsoap.org/ws/2004/01/Federation/group")
            {
                return new SamlGroupAttribute(values[0]);
            }
            else
            {
                return new SamlAttribute(attributeName, attributeNamespace, values);
            }
        }

        /// <summary>
        /// Factory method to create SamlConditions based on the supplied XmlElement.
        /// </summary>
        /// <param name="element">The XmlElement containing the Saml Conditions XML.</param>
        /// <returns>The new SamlConditions instance.</returns>
        public virtual SamlConditions LoadSamlConditionsXml(XmlElement element)
        {
            return new SamlConditions(element);
        }

        /// <summary>
        /// Factory method to create SamlSubject based on the supplied XmlElement.
        /// </summary>
        /// <param name="element">The XmlElement containing the Saml subject XML.</param>
        /// <returns>The new SamlSubject instance.</returns>
        public virtual SamlSubject LoadSamlSubjectXml(XmlElement element)
        {
            return new SamlSubject(element);
        }

        /// <summary>
        /// Loads a security token from XML.
        /// </summary>
        /// <param name="element">XmlElement containing token information.</param>
        /// <returns>A security token instance.</returns>
        public override SecurityToken LoadTokenFromXml(XmlElement element)
        {
            // Makes sure the cache exists before the lookups below.
            this.EnsureCache();

            string assertionId = this.GetTokenAssertionId(element);

            SecurityToken token;

            // A plain substring test on the serialized XML: any literal "<Key>" chooses the SubId
            // token type, and a prefixed element such as "<x:Key>" does not.
            if (element.OuterXml.Contains("<Key>"))
            {
                // The cache is keyed by assertion ID, and the as-cast means an entry of the other
                // token type counts as a miss.
                TfSubIdSaml tokenCached = this.TokenCache[assertionId] as TfSubIdSaml;

                if (null != tokenCached)
                {
                    token = tokenCached;
                }
                else
                {
                    // Parsed tokens are not added to the cache here.
                    token = new TfSubIdSaml(element, false);
                }
            }
            else
            {
                TFSamlToken tokenCached = this.TokenCache[assertionId] as TFSamlToken;

                if (null != tokenCached)
                {
                    token = tokenCached;
                }
                else
                {
                    token = new TFSamlToken(element);
                }
            }

            return token;
        }

        /// <summary>
        ///   Loads the token from key information.
        /// </summary>
        /// <param name="keyInfo">the key information
        /// from which to load the token</param>
        /// <returns>the TFSamlToken</returns>
        public override SecurityToken LoadTokenFromKeyInfo(KeyInfo keyInfo)
        {
            if (keyInfo == null)
            {
                throw new ArgumentNullException("keyInfo");
            }

            this.EnsureCache();

            TFSamlToken token = null;

            // Only SAML 1.1 key identifiers are looked at; the first match found in the cache, or
            // failing that in the current SOAP context, ends the search; null if none.
            foreach (KeyInfoClause clause in keyInfo)
            {
                if (clause is SecurityTokenReference)
                {
                    SecurityTokenReference str = clause as SecurityTokenReference;

                    if ((str.KeyIdentifier != null) && (str.KeyIdentifier.ValueType == SAMLConstants.KeyIdentifier.SAMLAssertionValueType))
                    {
                        // Look in the cache first
                        token = this.TokenCache[str.KeyIdentifier.Identifier] as TFSamlToken;

                        if (null != token)
                        {
                            break;
                        }

                        // Look in current soap context
                        if (SoapContext.Current != null)
                        {
                            token = SoapContext.Current.Security.Tokens[str.KeyIdentifier.Identifier] as TFSamlToken;

                            if (null != token)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return token;
        }

        /// <summary>
        /// Throws a configuration error only if TokenCache yields null, which a derived class
        /// overriding TokenCache can cause.
        /// </summary>
        private void EnsureCache()
        {
            if (null == this.TokenCache)
            {
                throw new ConfigurationErrorsException(Properties.Resources.InvalidTokenCacheProperty);
            }
        }

        /// <summary>
        /// Checks the element is a SAML Assertion before reading the required AssertionID, which is
        /// used as the cache key.
        /// </summary>
        private string GetTokenAssertionId(XmlElement element)
        {
            // Get some required information out of the assertion begin
            SamlUtilities.VerifySamlXmlElement(element, "element", SAMLConstants.ElementNames.Assertion);

            return SamlUtilities.GetRequiredAttribute(SAMLConstants.AttributeNames.AssertionID, element);
        }

        private ISecurityTokenCache _cache = null;

        /// <summary>
        /// Replaced by 2048 or the configured value in every constructor, so -1 never reaches the
        /// cache.
        /// </summary>
        private int _cacheLimit = -1;

        private object _lock = new object();
    }
}
