/*
 * Represents a SAML 1.1 assertion as a WSE security token, built in one of two ways. One way
 * starts from an issuing request, with the shared SamlTokenManager supplying the profile,
 * conditions, subject, authentication method, attributes and locality. The other loads a signed
 * Assertion element through LoadXml. Loading verifies the enveloped XML signature before anything
 * else, keeps a copy of the element so GetXml can hand it back unchanged, reads the header
 * attributes and the first Conditions, AuthenticationStatement, AttributeStatement and Advice
 * children, and then asks the manager for a principal. Tokens built from a request are checked by
 * CheckValid and serialized by GetXml. SamlSubjectLocality and SamlNameIdentifier are small
 * elements that round-trip through GetXml and LoadXml in the same way.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.Web;
using System.Security.Principal;
using Microsoft.Web.Services3.Addressing;
using Microsoft.Web.Services3.Configuration;
using Microsoft.Web.Services3.Design;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Cryptography;
using Microsoft.Web.Services3.Security.Tokens;
using Microsoft.Web.Services3.Xml;
using Minerex.Financial.Security.Principal;
using Minerex.Financial.Security.WebServices.Security.Token.TFSaml.Properties;

namespace Minerex.Financial.Security.WebServices.Security.Token.TFSaml
{
    /// <summary>
    /// Token state lives in private fields that are filled either by the issuing constructors or by
    /// LoadXml. Most properties derive from _conditions, _subject or _attributeSubject rather than
    /// storing their own copies.
    /// </summary>
    public class TFSamlToken : SecurityToken, IIssuedToken, IDerivableToken
    {
        /// <summary>
        /// Each field comes from the shared manager, and CheckValid runs last because it needs all
        /// of them at once, including a non-empty Id and a non-null issuer. This overload passes no
        /// signing token when the attributes are built.
        /// </summary>
        public TFSamlToken(KeyAlgorithm key,
            RequestSecurityToken rst,
            Uri tokenIssuer,
            SecurityToken baseToken)
            : base(WSTrustSaml.TokenTypes.SAMLAssertion)
        {
            _profile = _stm.GetSamlTokenProfile(key, rst);
            _conditions = _stm.GetSamlConditions(key, rst, baseToken);
            _subject = _stm.GetSamlSubject(key, baseToken);
            // Local time is used here and converted to UTC only in GetXml. A value of now also
            // stays inside CheckValid's future-time tolerance.
            _authenticationInstant = DateTime.Now;
            _authenticationMethod = _stm.GetSamlAuthenticationMethod(key, baseToken);
            // The attributes are scoped to the request's AppliesTo and wrapped read-only, so
            // callers cannot add to them through Attributes.
            _attributes = _stm.GetSamlAttributes(key, baseToken, rst.AppliesTo, null).AsReadOnly();
            _issueInstant = DateTime.Now;
            _tokenIssuer = tokenIssuer;
            _subjectLocality = _stm.GetSamlSubjectLocality();
            // The principal is taken directly from the base token; only tokens loaded from XML ask
            // the manager to build a principal.
            _principal = baseToken.Principal;
            CheckValid();
        }

        /// <summary>
        /// Same as the first constructor, except that the signing token also feeds attribute
        /// generation and is kept for the SigningToken property.
        /// </summary>
        public TFSamlToken(KeyAlgorithm key,
            RequestSecurityToken rst,
            Uri tokenIssuer,
            SecurityToken baseToken,
            SecurityToken signingToken)
            : base(WSTrustSaml.TokenTypes.SAMLAssertion)
        {
            _profile = _stm.GetSamlTokenProfile(key, rst);
            _conditions = _stm.GetSamlConditions(key, rst, baseToken);
            _subject = _stm.GetSamlSubject(key, baseToken);
            _authenticationInstant = DateTime.Now;
            _authenticationMethod = _stm.GetSamlAuthenticationMethod(key, baseToken);
            _attributes = _stm.GetSamlAttributes(key, baseToken, rst.AppliesTo, signingToken).AsReadOnly();
            _issueInstant = DateTime.Now;
            _tokenIssuer = tokenIssuer;
            _subjectLocality = _stm.GetSamlSubjectLocality();
            _principal = baseToken.Principal;
            _signingToken = signingToken;
            CheckValid();
        }

        /// <summary>
        /// Delegates to LoadXml, which requires an enveloped signature and throws SecurityFault
        /// when it is missing or invalid.
        /// </summary>
        public TFSamlToken(XmlElement element)
            : base(WSTrustSaml.TokenTypes.SAMLAssertion)
        {
            LoadXml(element);
        }


        /// <summary>
        /// Resolved once per type from the configured token managers by the SAML assertion token
        /// type, and shared by every instance. If the manager registered for that type is not a
        /// SamlTokenManager, the cast throws when the type is first used.
        /// </summary>
        private static SamlTokenManager _stm = (SamlTokenManager)SecurityTokenManager.GetSecurityTokenManagerByTokenType(WSTrustSaml.TokenTypes.SAMLAssertion);

        ////////////////////
        //// PROPERTIES ////
        ////////////////////

        private XmlElement _samlTokenElement;
        /// <summary>
        /// Starts as an empty collection so Attributes is never null before a constructor or
        /// LoadXml replaces it.
        /// </summary>
        private ReadOnlySamlAttributeCollection _attributes = new ReadOnlySamlAttributeCollection();
        public virtual ReadOnlySamlAttributeCollection Attributes
        {
            get { return _attributes; }
        }

        private string _authenticationMethod;
        private DateTime _authenticationInstant = DateTime.MinValue;
        /// <summary>
        /// Mirrors Id; GetXml writes this value to both the AssertionID and ID attributes.
        /// </summary>
        public string AssertionID
        {
            get { return Id; }
        }

        public virtual Uri AudienceUri
        {
            get { return _conditions.AudienceUri; }
        }

        public virtual DateTime AuthenticationInstant
        {
            get { return _authenticationInstant; }
        }

        public virtual string AuthenticationMethod
        {
            get { return _authenticationMethod; }
        }

        /// <summary>
        /// The setter accepts null, which CheckValid then rejects with ConditionsMissing. Getters
        /// such as AudienceUri, EffectiveTime and IsCurrent read through this field directly.
        /// </summary>
        private SamlConditions _conditions = new SamlConditions();
        /// <summary>
        /// Conditions of the SAML token
        /// </summary>
        public virtual SamlConditions Conditions
        {
            get { return _conditions; }
            set { _conditions = value; }
        }

        public virtual string ConfirmationMethod
        {
            get
            {
                // Only the authentication-statement subject is consulted here; the
                // attribute-statement subject is ignored.
                if (null != _subject)
                    return _subject.ConfirmationMethod;
                return null;
            }
        }

        public virtual DateTime EffectiveTime
        {
            get { return _conditions.EffectiveTime; }
        }

        public virtual DateTime ExpirationTime
        {
            get { return _conditions.ExpirationTime; }
        }

        public override string Id
        {
            get { return base.Id; }
            // Id cannot be changed after construction. LoadXml writes base.Id directly to get
            // around this setter.
            set { throw new InvalidOperationException(string.Format(Resources.ReadOnlyProperty, "Id")); }
        }

        public override bool IsCurrent
        {
            // Validity in time is decided entirely by the conditions' window, not by IssueInstant
            // or AuthenticationInstant.
            get { return _conditions.IsCurrent; }
        }

        public override bool IsExpired
        {
            get { return _conditions.IsExpired; }
        }

        private DateTime _issueInstant = DateTime.MinValue;

        public virtual DateTime IssueInstant
        {
            get { return _issueInstant; }
        }

        private KeyAlgorithm _proofKey;
        /// <summary>
        /// Value of the proof key that is extracted during deserialization
        /// </summary>
        public override KeyAlgorithm Key
        {
            // The key is resolved in a fixed order: the cached proof key, then a symmetric key
            // built from the proof token bytes and cached, then the authentication subject's key,
            // then the attribute subject's key. For example, a loaded token with no proof token
            // whose subject carries a key returns that subject key.
            get 
            {
                if (null != _proofKey)
                {
                    return _proofKey;
                }
                else if (null != _proofToken && null != _proofToken.KeyBytes)
                {
                    // The key is created through the manager for the SAML token type and filled
                    // with the proof token bytes on the next line. Because it is stored in
                    // _proofKey, later reads take the first branch.
                    _proofKey = SecurityTokenManager.CreateTokenKeyAlgorithm(WSTrustSaml.TokenTypes.SAMLAssertion, typeof(SymmetricKeyAlgorithm)) as SymmetricKeyAlgorithm;
                    (_proofKey as SymmetricKeyAlgorithm).KeyBytes = _proofToken.KeyBytes;
                    return _proofKey;
                }
                else if (null != _subject)
                {
                    return _subject.Key;
                }
                else if (null != _attributeSubject)
                {
                    return _attributeSubject.Key;
                }
                else
                {
                    return null;
                }
            }
        }

        public byte[] KeyBytes
        {
            get
            {
                if (null == Key)
                {
                    return null;
                }
                // The cast assumes the resolved key is symmetric; a subject key of another
                // algorithm type throws InvalidCastException here.
                return ((SymmetricKeyAlgorithm)Key).KeyBytes;
            }
        }

        private KeyIdentifier _keyIdentifier;
        public override KeyIdentifier KeyIdentifier
        {
            get 
            {
                // Built on first read from AssertionID with the SAML assertion value type, then
                // cached for later reads.
                if (null == _keyIdentifier)
                {
                    _keyIdentifier = new KeyIdentifier(AssertionID, SAMLConstants.KeyIdentifier.SAMLAssertionValueType);
                }
                return _keyIdentifier; 
            }
        }

        /// <summary>
        /// Defaults to 1.1, which GetXml writes out; LoadXml rejects any other version pair.
        /// </summary>
        private int _majorVersion = 1;
        public virtual int MajorVersion
        {
            get { return _majorVersion; }
        }

        private int _minorVersion = 1;
        public virtual int MinorVersion
        {
            get { return _minorVersion; }
        }

        public string NameIdentifierFormat
        {
            get
            {
                // The authentication subject wins, and the attribute subject is the fallback. For
                // example, with _subject null and _attributeSubject carrying a name identifier,
                // its Format is returned; if neither carries one, the result is null.
                if ((null == _subject || null == _subject.NameIdentifier) &&
                    (null == _attributeSubject || null == _attributeSubject.NameIdentifier))
                {
                    return null;
                }
                else if (null == _subject || null == _subject.NameIdentifier)
                {
                    return _attributeSubject.NameIdentifier.Format;
                }
                return _subject.NameIdentifier.Format;
            }
        }

        public string NameIdentifierValue
        {
            get
            {
                // Uses the same precedence as NameIdentifierFormat, so the value and format always
                // come from the same subject.
                if ((null == _subject || null == _subject.NameIdentifier) &&
                    (null == _attributeSubject || null == _attributeSubject.NameIdentifier))
                {
                    return null;
                }
                else if (null == _subject || null == _subject.NameIdentifier)
                {
                    return _attributeSubject.NameIdentifier.Value;
                }
                return _subject.NameIdentifier.Value;
            }
        }

        private IPrincipal _principal;
        public override IPrincipal Principal
        {
            get { return _principal; }
            // Read-only; the principal is set only by the constructors or by LoadXml through the
            // manager.
            set { throw new InvalidOperationException(string.Format(Resources.ReadOnlyProperty, "Principal")); }
        }

        private string _profile;
        /// <summary>
        /// Advice profile
        /// </summary>
        public virtual string Profile
        {
            get { return _profile; }
        }

        /// <summary>
        /// Proof key
        /// </summary>
        public virtual KeyAlgorithm ProofKey
        {
            get {return _proofKey;}
            set {_proofKey = value;}
        }

        private SecurityToken _signingToken;
        public SecurityToken SigningToken
        {
            get { return _signingToken; }
        }

        public virtual SamlSubject Subject
        {
            get
            {
                // Prefers the authentication-statement subject and falls back to the
                // attribute-statement subject, so the result is null only when both are absent.
                if (null != _subject)
                {
                    return _subject;
                }
                return _attributeSubject;
            }
        }

        public override bool SupportsDataEncryption
        {
            // Both encryption and signing support depend solely on whether Key resolves through
            // its fallback chain.
            get { return (null != Key); }
        }

        public override bool SupportsDigitalSignature
        {
            get { return (null != Key); }
        }

        public override string TokenType
        {
            get { return WSTrustSaml.TokenTypes.SAMLAssertion; }
        }



        public virtual AppliesTo AppliesTo
        {
            get
            {
                return _conditions.AppliesTo;
            }
            set
            { }
        }

        SecurityToken _baseToken;
        public virtual SecurityToken BaseToken
        {
            get { return _baseToken; }
            set { _baseToken = value; }
        }

        public virtual LifeTime LifeTime
        {
            get { return _conditions.LifeTime; }
            set { throw new InvalidOperationException(string.Format(Resources.ReadOnlyProperty, "LifeTime")); }
        }

        /// <summary>
        /// Read by Key: when the token has no cached proof key, its KeyBytes become the symmetric
        /// proof key.
        /// </summary>
        RequestedProofToken _proofToken = null;
        public virtual RequestedProofToken ProofToken
        {
            get { return _proofToken; }
            set { _proofToken = value; }
        }

        SecurityTokenCollection _supportingTokens = new SecurityTokenCollection();
        public virtual SecurityTokenCollection SupportingTokens
        {
            get { return _supportingTokens; }
            set { _supportingTokens = value; }
        }

        EndpointReference _tokenIssuer = null;
        public virtual EndpointReference TokenIssuer
        {
            get { return _tokenIssuer; }
            set { _tokenIssuer = value; }
        }

        /// <summary>
        /// Filled from the AuthenticationStatement; _attributeSubject comes from the
        /// AttributeStatement. CheckValid needs at least one of them, and the two must be equal
        /// when both are present.
        /// </summary>
        SamlSubject _subject;
        SamlSubject _attributeSubject;
        SamlSubjectLocality _subjectLocality;


        /////////////////
        //// METHODS ////
        /////////////////

        public virtual void CheckValid()
        {
            // The checks run in order: Id, authentication instant, conditions, subjects, issuer.
            // The first failure throws SecurityFormatException.
            if (Id == null || Id.Length == 0)
            {
                throw new SecurityFormatException(Resources.AssertionIDAttributeMissing);
            }
            // An authentication method with no instant is rejected, because MinValue is the marker
            // for an instant that was never set.
            if (null != _authenticationMethod && DateTime.Equals(_authenticationInstant, DateTime.MinValue))
            {
                throw new SecurityFormatException(Resources.AuthenticationInstantMissing);
            }
            if (null != _authenticationMethod)
            {
                // The instant may lie in the future by no more than the configured tolerance. For
                // example, with five minutes of tolerance, an instant ten minutes ahead throws,
                // while one two minutes ahead passes.
                if (_authenticationInstant > DateTime.Now.Add(WebServicesConfiguration.SecurityConfiguration.TimeToleranceInSeconds))
                {
                    throw new SecurityFormatException(Resources.InvalidAuthenticationInstant);
                }
            }
            if (null == _conditions)
            {
                throw new SecurityFormatException(Resources.ConditionsMissing);
            }
            // Conditions validate themselves, for example their own time window, before the
            // subjects are examined.
            _conditions.CheckValid();

            if (null == _subject && null == _attributeSubject)
            {
                throw new SecurityFormatException(Resources.SubjectMissing);
            }
            if (null != _subject)
            {
                _subject.CheckValid();
            }
            if (null != _attributeSubject)
            {
                _attributeSubject.CheckValid();
            }
            // When both statements carry a subject they must describe the same one, according to
            // SamlSubject.Equals.
            if (null != _subject && null != _attributeSubject && !_subject.Equals(_attributeSubject))
            {
                throw new SecurityFormatException(string.Format(Resources.SubjectXmlError, "AuthenticationStatement", "AttributeStatement", "Subject"));
            }

            if (_tokenIssuer == null)
            {
                throw new SecurityFormatException(Resources.IssuerMissing);
            }
        }

        /// <summary>
        /// Identity is the type plus the assertion Id, so two token objects loaded from the same
        /// assertion compare equal. GetHashCode hashes the same Id to stay consistent with this.
        /// </summary>
        public override bool Equals(SecurityToken token)
        {
            if (null == token)
            {
                return false;
            }
            return token is TFSamlToken && Id == token.Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override XmlElement GetXml(XmlDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            // A loaded token returns a deep copy of the original element imported into the
            // caller's document. This keeps the signed bytes exactly as received, including the
            // Signature and any Advice.
            if (null != _samlTokenElement)
            {
                return (XmlElement)document.ImportNode(_samlTokenElement, true);
            }

            // A token built from a request must be valid before it is serialized; its children are
            // appended in the order conditions, advice, authentication statement, attribute
            // statement, and any part returning null is skipped.
            CheckValid();
            XmlElement assertionElement = SamlUtilities.CreateSamlElement(document, "Assertion");
            assertionElement.SetAttribute("AssertionID", Id);
            assertionElement.SetAttribute("ID", Id);
            assertionElement.SetAttribute("MajorVersion", _majorVersion.ToString());
            assertionElement.SetAttribute("MinorVersion", _minorVersion.ToString());
            // The Issuer attribute is taken from the endpoint reference's address value.
            assertionElement.SetAttribute("Issuer", ((OpenAttributeUriElement)_tokenIssuer.Address).Value.ToString());
            // Written in UTC with whole-second precision and invariant culture. For example,
            // 14:05:09.8 local time at UTC+1 becomes 13:05:09Z; the fraction is dropped.
            assertionElement.SetAttribute("IssueInstant", _issueInstant.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));


            XmlElement tempElement = _conditions.GetXml(document);
            if (null != tempElement)
            {
                assertionElement.AppendChild(tempElement);
            }

            tempElement = GetAdviceXml(document);
            if (null != tempElement)
            {
                assertionElement.AppendChild(tempElement);
            }

            tempElement = GetAuthenticationStatementXml(document);
            if (null != tempElement)
            {
                assertionElement.AppendChild(tempElement);
            }

            tempElement = GetAttributeStatementXml(document);
            if (null != tempElement)
            {
                assertionElement.AppendChild(tempElement);
            }

            return assertionElement;
        }

        public override void LoadXml(XmlElement element)
        {
            // Reset happens before the null check, so the token's earlier state is discarded even
            // when the call then throws.
            Clear();
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }


            // Load the assertion information

            SamlUtilities.VerifySamlXmlElement(element, "element", "Assertion");

            // The signature must verify before any content is read, and the boolean argument makes
            // an unsigned assertion an error.
            VerifySignedTokenXml(element, true);

            // The copy lives in its own document that shares the caller's name table, so later
            // changes to the caller's document do not affect what GetXml returns.
            XmlDocument doc = new XmlDocument(element.OwnerDocument.NameTable);
            _samlTokenElement = (XmlElement)doc.ImportNode(element, true);
            // Writes base.Id directly because this class's Id setter always throws.
            base.Id = SamlUtilities.GetRequiredAttribute("AssertionID", element);
            _tokenIssuer = new EndpointReference(new Uri(SamlUtilities.GetRequiredAttribute("Issuer", element)));
            // Converted to local time to match the DateTime.Now values used by the issuing
            // constructors.
            _issueInstant = SamlUtilities.GetRequiredUTCDateTimeAttributeAsLocalTime("IssueInstant", element);

            // Convert.ToInt32 throws FormatException when a version attribute is not numeric.
            _majorVersion = Convert.ToInt32(SamlUtilities.GetRequiredAttribute("MajorVersion", element));
            _minorVersion = Convert.ToInt32(SamlUtilities.GetRequiredAttribute("MinorVersion", element));


            if (!((_majorVersion == 1) && (_minorVersion == 1)))
            {
                throw new SecurityFormatException("Only SAML version 1.1 is supported.");
            }

            // check that we haven't seen more than one authentication statement
            bool authStatementDone = false;

            // check that we haven't seen more than one attribute statement
            bool attrStatementDone = false;

            // check that we haven't seen more than one advice
            bool adviceDone = false;

            // check that we haven't seen conditions yet
            bool tempConditionsDone = false;

            // Only the first occurrence of each known child is loaded, and later duplicates are
            // ignored. Elements outside the SAML namespace, such as ds:Signature, are skipped.
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlElement)
                {
                    // Make sure node is SAML assertion element
                    if (child.NamespaceURI != SAMLConstants.NamespaceURI)
                    {
                        //Ignore Signature Elements
                        continue;
                    }
                    switch (child.LocalName)
                    {
                        case "Conditions":
                            if (!tempConditionsDone)
                            {
                                _conditions = _stm.LoadSamlConditionsXml((XmlElement)child);
                                tempConditionsDone = true;
                            }
                            break;

                        case "AuthenticationStatement":
                            if (!authStatementDone)
                            {
                                LoadSamlAuthenticationStatementXml((XmlElement)child);
                                authStatementDone = true;
                            }
                            break;

                        case "AttributeStatement":
                            if (!attrStatementDone)
                            {
                                LoadSamlAttributeStatementXml((XmlElement)child);
                                attrStatementDone = true;
                            }
                            break;

                        case "Advice":
                            if (!adviceDone)
                            {
                                LoadSamlAdviceXml((XmlElement)child);
                                adviceDone = true;
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            // Runs last because the manager builds the principal from this token's already-loaded
            // subject, conditions and attributes.
            _principal = _stm.GetSamlPrincipal(this);
        }

        /// <summary>
        /// Only the first ds:Signature child is checked, and the search stops once it has been
        /// handled. When no signature is found, the outcome depends on throwIfNoSignature.
        /// </summary>
        public override void VerifySignedTokenXml(XmlElement element, bool throwIfNoSignature)
        {
            MessageSignature sig = null;
            XmlElement e = null;
            for (int i = 0; i < element.ChildNodes.Count; i++)
            {
                XmlNode node = element.ChildNodes[i];
                if (node is XmlElement)
                {
                    e = node as XmlElement;
                    if ((e.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#") && (e.LocalName == "Signature"))
                    {
                        XmlDocument doc = new XmlDocument();
                        // The whole assertion is deep-copied into a fresh document as its root, so
                        // MessageSignature can resolve references against it.
                        XmlNode importDoc = doc.ImportNode(element, true);
                        doc.AppendChild(importDoc);
                        sig = new MessageSignature(doc);
                        // The index i still points at the Signature in the copy, because a deep
                        // import keeps child order.
                        sig.LoadXml(importDoc.ChildNodes[i] as XmlElement);
                        // The signing token is whatever KeyInfo names, and it replaces any token
                        // passed to a constructor. An unresolvable KeyInfo counts as a failed
                        // signature.
                        _signingToken = SecurityTokenManager.GetTokenFromKeyInfo(sig.KeyInfo);
                        bool good = null != _signingToken;
                        if (good)
                        {
                            good = sig.CheckSignature(_signingToken.Key);
                        }
                        if (!good)
                        {
                            throw new SecurityFault("The signature or decryption was invalid", SecurityFault.FailedCheckCode);
                        }
                        break;
                    }
                }
            }

            if (null == sig && throwIfNoSignature)
            {
                throw new SecurityFault("The signature or decryption was invalid",
                    SecurityFault.FailedCheckCode,
                    new Exception("The token's envelope signature is required."));
            }
        }

        ///////////////////////
        //// Private/Helpers //
        ///////////////////////
        private void Clear()
        {
            _samlTokenElement = null;
            _authenticationInstant = DateTime.MinValue;
            _authenticationMethod = null;
            _conditions = new SamlConditions();
            _subject = null;
            _profile = null;
            _tokenIssuer = null;
            _issueInstant = DateTime.MinValue;
            _principal = null;
            _attributes     = new ReadOnlySamlAttributeCollection();
            _attributeSubject = null;
        }

        /// <summary>
        /// Returns null, so GetXml writes no Advice for a token built from a request. Profile
        /// therefore round-trips only through the stored original element, unless a subclass
        /// overrides this method.
        /// </summary>
        protected virtual XmlElement GetAdviceXml(XmlDocument document)
        {
            return null;
        }
        protected virtual XmlElement GetAttributeStatementXml(XmlDocument document)
        {
            XmlElement attributeStatement = null;
            // No statement is written without attributes, even if an attribute subject is set.
            // When present, the subject comes first and the attributes follow.
            if (_attributes.Count > 0)
            {
                attributeStatement = SamlUtilities.CreateSamlElement(document, "AttributeStatement");

                if (null != _attributeSubject)
                {
                    attributeStatement.AppendChild(_attributeSubject.GetXml(document));
                }
                foreach (DictionaryEntry de in _attributes)
                {
                    // The collection enumerates DictionaryEntry pairs, and the SamlAttribute is
                    // carried in the entry's Value.
                    SamlAttribute att = de.Value as SamlAttribute;
                    XmlElement attributeElement = att.GetXml(document);
                    attributeStatement.AppendChild(attributeElement);
                }
            }
            return attributeStatement;
        }

        protected virtual XmlElement GetAuthenticationStatementXml(XmlDocument document)
        {
            // Always written, unlike the attribute statement. It carries the method, the UTC
            // instant in the same format as IssueInstant, the subject and the locality.
            XmlElement authenticationStatement = SamlUtilities.CreateSamlElement(document, "AuthenticationStatement");
            authenticationStatement.SetAttribute("AuthenticationMethod", _authenticationMethod.ToString());
            authenticationStatement.SetAttribute("AuthenticationInstant", _authenticationInstant.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
            authenticationStatement.AppendChild(_subject.GetXml(document));
            authenticationStatement.AppendChild(_subjectLocality.GetXml(document));
            return authenticationStatement;
        }
        protected virtual void LoadSamlAdviceXml(XmlElement element)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement)
                {
                    // Only the first Profile element in the SAML namespace is read; its text
                    // becomes Profile.
                    if (node.LocalName == "Profile" && node.NamespaceURI == SAMLConstants.NamespaceURI)
                    {
                        _profile = ((XmlElement)node).InnerText;
                        break;
                    }
                }
            }
        }
        protected virtual void LoadSamlAttributeStatementXml(XmlElement element)
        {
            // Cleared first, so a statement without a Subject leaves no attribute subject behind.
            // If several Subject elements appear, the last one wins.
            _attributeSubject = null;
            SamlAttributeCollection tempAttributes = new SamlAttributeCollection();
            foreach (XmlNode childNode in element.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    //Ignore Signature Elements
                    if (childNode.NamespaceURI != SAMLConstants.NamespaceURI)
                    {
                        continue;
                    }
                    switch (childNode.LocalName)
                    {
                        // Deserialize the attribute
                        case "Attribute":
                            tempAttributes.Add(_stm.LoadSamlAttributeXml((XmlElement)childNode));
                            break;
                        // Deserialize the subject
                        case "Subject":
                            _attributeSubject = _stm.LoadSamlSubjectXml((XmlElement)childNode);
                            break;
                        default:
                            break;
                    }
                }
            }
            // Replaces any attributes from the constructors or Clear with the newly loaded set,
            // wrapped read-only.
            _attributes = tempAttributes.AsReadOnly();
        }

        protected virtual void LoadSamlAuthenticationStatementXml(XmlElement element)
        {
            _authenticationMethod = SamlUtilities.GetRequiredAttribute("AuthenticationMethod", element);
            _authenticationInstant = SamlUtilities.GetRequiredUTCDateTimeAttributeAsLocalTime("AuthenticationInstant", element);

            bool subjectSeen = false;
            foreach (XmlNode childNode in element.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    //Ignore Signature Elements
                    if (childNode.NamespaceURI != SAMLConstants.NamespaceURI)
                    {
                        continue;
                    }
                    switch (childNode.LocalName)
                    {
                        // Deserialize the subject locality
                        case "SubjectLocality":
                            // If several SubjectLocality elements appear, the last one wins; only
                            // the first Subject is kept.
                            _subjectLocality = new SamlSubjectLocality((XmlElement)childNode);
                            break;
                        // Deserialize the subject
                        case "Subject":
                            if (!subjectSeen)
                            {
                                _subject = _stm.LoadSamlSubjectXml((XmlElement)childNode);
                                subjectSeen = true;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // A statement with no Subject element fails here, while a Subject the manager loads as
            // null fails on the following check.
            if (!subjectSeen)
            {
                throw SamlUtilities.ElementMissing("Subject", element);
            }
            if (null == _subject)
            {
                throw new SecurityFormatException(Resources.SamlSubjectNameMissing);
            }
        }
    }

    /// <summary>
    /// Holds the optional IPAddress and DNSAddress of the authenticated subject; GetXml leaves out
    /// either one when it is null or empty.
    /// </summary>
    public class SamlSubjectLocality : IXmlElement
    {
        public SamlSubjectLocality(string ipAddress, string dnsAddress)
        {
            _ipAddress = ipAddress;
            _dnsAddress = dnsAddress;
        }
        public SamlSubjectLocality(XmlElement element)
        {
            LoadXml(element);
        }

        string _ipAddress;
        string _dnsAddress;
        public XmlElement GetXml(XmlDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            XmlElement subjectLocality = SamlUtilities.CreateSamlElement(document, "SubjectLocality");
            if (!string.IsNullOrEmpty(_ipAddress))
            {
                XmlAttribute ipAddressAttr = document.CreateAttribute("IPAddress");
                ipAddressAttr.Value = _ipAddress;
                subjectLocality.Attributes.Append(ipAddressAttr);
            }
            if (!string.IsNullOrEmpty(_dnsAddress))
            {
                XmlAttribute dnsAddressAttr = document.CreateAttribute("DNSAddress");
                dnsAddressAttr.Value = _dnsAddress;
                subjectLocality.Attributes.Append(dnsAddressAttr);
            }
            return subjectLocality;
        }

        public void LoadXml(XmlElement subjectLocalityElement)
        {
            if (subjectLocalityElement == null)
            {
                throw new ArgumentNullException("subjectLocalityElement");
            }

            SamlUtilities.VerifySamlXmlElement(subjectLocalityElement, "subjectLocalityElement", "SubjectLocality");

            // Load the subject locality information
            foreach (XmlAttribute attr in subjectLocalityElement.Attributes)
            {
                // Only attributes without a namespace count, so namespaced attributes with the
                // same local names are ignored.
                if (attr.LocalName == "IPAddress" && attr.NamespaceURI.Length == 0)
                {
                    _ipAddress = attr.Value;
                }
                else if (attr.LocalName == "DNSAddress" && attr.NamespaceURI.Length == 0)
                {
                    _dnsAddress = attr.Value;
                }
            }
        }

    }
    /// <summary>
    /// A SAML name identifier made of a format and a value; both must be non-empty, which
    /// CheckValid enforces on construction, load and serialization.
    /// </summary>
    public class SamlNameIdentifier : IXmlElement
    {
        /// <summary>
        /// Requires the base token to carry both a principal and an identity, and raises TrustFault
        /// with InvalidRequestCode when either is missing.
        /// </summary>
        public SamlNameIdentifier(SecurityToken baseToken)
        {
            if (null == baseToken)
            {
                throw new ArgumentNullException("baseToken");
            }

            if (null == baseToken.Principal)
            {
                throw new TrustFault("The request is invalid or malformed",
                    TrustFault.InvalidRequestCode,
                    new Exception(Resources.TokenPrincipalMissing));
            }
            if (null == baseToken.Identity)
            {
                throw new TrustFault("The request is invalid or malformed",
                    TrustFault.InvalidRequestCode,
                    new Exception(Resources.TokenIdentityMissing));
            }
            // An identity with a sub-id set uses that sub-id and its own format. Any other
            // identity keeps the field's default format and uses the identity's Name.
            if (baseToken.Identity is IStsIdentity && ((IStsIdentity)baseToken.Identity).SubIdSpecified)
            {
                _format = "http://schemas.minerex.com/20070607/SAML/Subject/SubId";
                _value = ((IStsIdentity)baseToken.Identity).SubId;
            }
            else
            {
                _value = baseToken.Identity.Name;
            }
            CheckValid();
        }

        /// <summary>
        /// The field initializer runs before any constructor body, so the default format is already
        /// in place when the base-token constructor keeps it.
        /// </summary>
        string _format = "http://schemas.xmlsoap.org/ws/2004/01/Federation/username";
        string _value;
        /// <summary>
        /// Uses the same default format as the field initializer and Clear.
        /// </summary>
        public SamlNameIdentifier(string value) : this("http://schemas.xmlsoap.org/ws/2004/01/Federation/username", value) { }

        public SamlNameIdentifier(string format, string value)
        {
            _format = format;
            _value = value;
            CheckValid();
        }

        public SamlNameIdentifier(XmlElement element)
        {
            LoadXml(element);
        }

        public string Format
        {
            get { return _format; }
        }

        public string Value
        {
            get { return _value; }
        }

        public virtual void CheckValid()
        {
            if (_value == null || _value.Length == 0)
            {
                throw new SecurityFormatException(Resources.SamlNameIdentifierInvalidValue);
            }
            if (_format == null || _format.Length == 0)
            {
                throw new SecurityFormatException(Resources.SamlNameIdentifierInvalidFormat);
            }
        }

        public override bool Equals(Object obj)
        {
            if (null == obj)
            {
                return false;
            }
            SamlNameIdentifier other = obj as SamlNameIdentifier;
            if (null == other)
            {
                return false;
            }
            // Compares format and value as ordinal strings. GetHashCode sums the two string
            // hashes, so equal identifiers hash alike.
            return _format == other.Format && _value == other.Value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode() + _format.GetHashCode();
        }

        public virtual XmlElement GetXml(XmlDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            CheckValid();
            XmlElement nameIdElment = SamlUtilities.CreateSamlElement(document, "NameIdentifier");
            nameIdElment.SetAttribute("Format", _format);
            nameIdElment.InnerText = _value;
            return nameIdElment;
        }

        public virtual void LoadXml(XmlElement element)
        {
            // Clear restores the default format, and a Format attribute replaces it only when
            // non-empty. GetAttribute returns an empty string when the attribute is absent, so an
            // identifier without Format gets the default.
            Clear();
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            SamlUtilities.VerifySamlXmlElement(element, "element", "NameIdentifier");

            string format = element.GetAttribute("Format");
            if (null != format && 0 < format.Length)
            {
                _format = format;
            }
            // The value is the element's whole text, and an empty text makes the following
            // CheckValid throw.
            _value = element.InnerText;
            CheckValid();
        }

        private void Clear()
        {
            _format = "http://schemas.xmlsoap.org/ws/2004/01/Federation/username";
            _value = null;
        }
    }
}
