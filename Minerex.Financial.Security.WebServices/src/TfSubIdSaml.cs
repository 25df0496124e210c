/*
 * Builds, signs, parses and verifies a SAML 1.1 assertion whose subject name identifier carries a
 * SubId, and exposes it as a security token with an AES-128 key. Two constructors create fresh
 * tokens: one generates a key, and the POST-profile one has none. A third rebuilds a token from an
 * Assertion element through LoadXml. GetXml turns the fields into an Assertion element, runs
 * CheckValid, then appends an enveloped XML signature made with a certificate from the configured
 * store; LoadXml checks that signature before it reads anything. The _samlPost flag decides which
 * lifetime Ttl reads, whether a Key child is written, and how subjects are built.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Configuration;
using System.IO;
using System.Text;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Tokens;
using Microsoft.Web.Services3.Security.Cryptography;
using Minerex.Financial.Security.WebServices.Security.Token.TFSaml.Properties;

namespace Minerex.Financial.Security.WebServices.Security.Token.TFSaml
{
    #region TfSubIdSaml
    /// <summary>
    /// Represents a SSO token from the security system providing authentication via the federated
    /// authentication system
    /// </summary>
    public class TfSubIdSaml : SecurityToken, IDerivableToken
    {

        /// <summary>
        /// Generated only by the non-POST constructor or read from a Key child in LoadXml, so it
        /// stays null for tokens built with the POST constructor; Key and KeyBytes read it
        /// directly.
        /// </summary>
        private SymmetricKeyAlgorithm _key = null;
        /// <summary>
        /// Lifetime used by Ttl outside POST mode and by IsCurrent; after LoadXml it is taken from
        /// the loaded subject, not from Conditions.
        /// </summary>
        private LifeTime _lifetime = null;
        private SamlNameIdentifier _nameIdentifier = null;
        private SubIdSamlSubject _subject = null;
        /// <summary>
        /// LoadXml rejects any version other than 1.1, and GetXml writes these two values
        /// unchanged.
        /// </summary>
        private int _majorVersion = 1;
        private int _minorVersion = 1;
        /// <summary>
        /// Clear sets this to null and LoadXml reloads it from the AuthenticationStatement;
        /// CheckValid demands an authentication instant only while it is non-null.
        /// </summary>
        private string _authenticationMethod = "urn:oasis:names:tc:SAML:1.0:am:unspecified";
        /// <summary>
        /// Subject distinguished name of the signing certificate; SignAssertion requires exactly
        /// one match for it in the store given by the next two fields.
        /// </summary>
        private string _certificateSubject;
        /// <summary>
        /// Store name and location are used both when signing and when looking up the signer's
        /// certificate during verification.
        /// </summary>
        private StoreName _storeName = StoreName.TrustedPeople;
        private StoreLocation _storeLocation = StoreLocation.LocalMachine;
        /// <summary>
        /// Copy of a loaded assertion; while it is set, GetXml returns an import of it instead of
        /// rebuilding, so the signed bytes survive a round trip untouched.
        /// </summary>
        private XmlElement _samlTokenElement = null;
        private string _tokenIssuer = "https://sts.example/saml";
        /// <summary>
        /// DateTime.MinValue marks "not set"; CheckValid tests the authentication instant against
        /// it.
        /// </summary>
        private DateTime _issueInstant = DateTime.MinValue;
        private DateTime _authenticationInstant = DateTime.MinValue;
        private SamlConditions _conditions = null;
        /// <summary>
        /// Chooses the SAML POST profile behaviour: no key, Ttl from Conditions, and the flag is
        /// passed on to every SubIdSamlSubject.
        /// </summary>
        private bool _samlPost = false;

        /// <summary>
        /// Use this constructor to create a new token
        /// </summary>
        /// <param name="subId"></param>
        /// <param name="ttl">Time-to-live for this token in seconds</param>
        /// <param name="issuer">url for issuer, defaults to https://sts.example/saml</param>
        ///<param name="certificateSubject">The certificate subject used to sign the outgoing message.</param>
        ///<param name="storeName">The store where the certificate is located.</param>
        ///<param name="storeLocation">The store location where the certificate is located.</param>
        ///<param name="samlTtlInSeconds">Time-to-live for the SAML token in seconds</param>
        public TfSubIdSaml(
            string subId,
            long ttl,
            string issuer,
            string certificateSubject,
            StoreName storeName,
            StoreLocation storeLocation, long samlTtlInSeconds)
            : base(SAMLConstants.KeyIdentifier.SAMLAssertionValueType)
        {
            _samlPost = false;
            _storeName = storeName;
            _storeLocation = storeLocation;
            // The private setter throws ArgumentNullException on a null subject, so construction
            // stops before any other state is built.
            CertificateSubject = certificateSubject;
            _nameIdentifier = new SamlNameIdentifier(SAMLConstants.SamlAttributeUris.TFSubId, subId);
            // Starts now and runs for ttl seconds; this is what Ttl and IsCurrent report for this
            // constructor.
            _lifetime = new LifeTime(DateTime.Now, ttl);
            // Conditions get their own window from samlTtlInSeconds, so with ttl 3600 and
            // samlTtlInSeconds 300 Ttl still reports 3600.
            _conditions = new SamlConditions(samlTtlInSeconds);
            // This key is what Key and KeyBytes expose and what GetXml writes base64-encoded into
            // the Key element.
            _key = (SymmetricKeyAlgorithm)KeyAlgorithm.Create("AES128");
            _key.GenerateKey();
            // A null issuer keeps the field's default value.
            _tokenIssuer = (issuer != null) ? issuer : _tokenIssuer;
            _issueInstant = DateTime.Now;
            _authenticationInstant = DateTime.Now;
        }

        /// <summary>
        /// Use this constructor to create a new token for the SAML POST profile
        /// </summary>
        /// <param name="subId"></param>
        /// <param name="ttl">Time-to-live for this token in seconds</param>
        /// <param name="issuer">url for issuer, defaults to https://sts.example/saml</param>
        ///<param name="certificateSubject">The certificate subject used to sign the outgoing message.</param>
        ///<param name="storeName">The store where the certificate is located.</param>
        ///<param name="storeLocation">The store location where the certificate is located.</param>
        public TfSubIdSaml(
            string subId,
            long ttl,
            string issuer,
            string certificateSubject,
            StoreName storeName,
            StoreLocation storeLocation)
            : base(SAMLConstants.KeyIdentifier.SAMLAssertionValueType)
        {
            // POST tokens get no key, so GetXml emits no Key element and Key returns null.
            _samlPost = true;
            _storeName = storeName;
            _storeLocation = storeLocation;
            CertificateSubject = certificateSubject;
            _nameIdentifier = new SamlNameIdentifier(SAMLConstants.SamlAttributeUris.TFSubId, subId);
            _lifetime = new LifeTime(DateTime.Now, ttl);
            // Both the lifetime and the Conditions are built from the same ttl, and Ttl reads the
            // Conditions one in this mode.
            _conditions = new SamlConditions(ttl);
            _tokenIssuer = (issuer != null) ? issuer : _tokenIssuer;
            _issueInstant = DateTime.Now;
            _authenticationInstant = DateTime.Now;
        }


        /// <summary>
        /// Use this constructor to re-create a token instance from is &lt;saml:Assertion&gt;  element form. 
        /// </summary>
        /// <param name="element">TfSubIdToken in element form</param>
        public TfSubIdSaml(XmlElement element, bool samlPost) : base(SAMLConstants.KeyIdentifier.SAMLAssertionValueType)
        {
            // Must be set before LoadXml, because LoadSamlSubjectXml passes it to
            // SubIdSamlSubject.
            _samlPost = samlPost;
            LoadXml(element);
        }

        /// <summary>
        /// SubId is the TF SubId of the caller.
        /// </summary>
        public string SubId
        {
            get
            {
                // Null when no subject has been loaded or constructed, for example right after
                // Clear.
                if (_nameIdentifier == null)
                {
                    return null;
                }
                else
                {
                    return _nameIdentifier.Value;
                }
            }
        }

        /// <summary>
        /// TTL is the seconds since creation that this token should be considered valid.
        /// </summary>
        public long Ttl
        {
            get
            {
                // POST mode measures the Conditions lifetime, otherwise the token lifetime; a
                // missing lifetime yields 0.
                if (_samlPost)
                {
                    if (_conditions.LifeTime == null)
                    {
                        return 0;
                    }
                    // The cast truncates: a window of 299.9 seconds reports 299.
                    return (long)(_conditions.LifeTime.Expires - _conditions.LifeTime.Created).TotalSeconds;
                }
                else
                {
                    if (_lifetime == null)
                    {
                        return 0;
                    }
                    TimeSpan ttl = _lifetime.Expires - _lifetime.Created;
                    return (long)ttl.TotalSeconds;
                }
            }
        }

        /// <summary>
        /// Conditions represents the complete SAML Conditions object for this token.
        /// </summary>
        public SamlConditions Conditions
        {
            get { return _conditions; }
        }

        /// <summary>
        /// Write-only; it exists only to reject null before the value is stored.
        /// </summary>
        private string CertificateSubject
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("CertificateSubject");
                }
                _certificateSubject = value;
            }
        }

        private StoreName StoreName
        {
            set { _storeName = value; }
        }

        private StoreLocation StoreLocation
        {
            set { _storeLocation = value; }
        }

        /// <summary>
        /// Returns an XML value literal for this token.
        /// </summary>
        /// <param name="document">the document to which the value should be added</param>
        /// <returns></returns>
        public override XmlElement GetXml(XmlDocument document)
        {
            // A null document is rejected before the whitespace setting below is applied to it.
            if (document == null) throw new ArgumentNullException("document");

            // Keeps saved output from reformatting the signed content.
            document.PreserveWhitespace = true;

            // A loaded token returns its original signed element; nothing below is rebuilt or
            // re-signed.
            if (_samlTokenElement != null)
            {
                return (XmlElement)document.ImportNode(_samlTokenElement, true);
            }

            XmlElement element = SamlUtilities.CreateSamlElement(document, SAMLConstants.ElementNames.Assertion);
            // The Id goes into both AssertionID and ID; SignedXml resolves the "#Id" reference
            // only through an Id, id or ID attribute, so the ID copy is what lets signing and
            // VerifyAssertionSignature find the assertion.
            element.SetAttribute(SAMLConstants.AttributeNames.AssertionID, Id);
            element.SetAttribute("ID", Id);
            element.SetAttribute(SAMLConstants.AttributeNames.MajorVersion, _majorVersion.ToString());
            element.SetAttribute(SAMLConstants.AttributeNames.MinorVersion, _minorVersion.ToString());
            element.SetAttribute(SAMLConstants.AttributeNames.Issuer, _tokenIssuer);
            // Written as UTC with second precision, so fractional seconds are lost.
            element.SetAttribute(SAMLConstants.AttributeNames.IssueInstant,
                                 _issueInstant.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
            element.AppendChild(_conditions.GetXml(document));
            // This call rebuilds _subject through GetSamlSubject, which CheckValid below then
            // requires, so it must come first.
            element.AppendChild(GetAuthenticationStatementXml(document));
            // The symmetric key travels as a base64 child only for non-POST tokens.
            if (_key != null && _samlPost == false)
            {
                XmlElement keyElement = document.CreateElement("Key");
                keyElement.InnerText = Convert.ToBase64String(_key.KeyBytes);
                element.AppendChild(keyElement);
            }

            // Validation runs before signing; a SecurityFormatException here leaves the element
            // unsigned.
            CheckValid();
            // Merges adjacent text nodes so the canonical form that gets signed is stable.
            document.Normalize();
            // Appends the Signature as the assertion's last child; the element returned is the
            // signed one.
            SignAssertion(element);

            return element;
        }

        /// <summary>
        /// Call to check that the SAML token is valid.
        /// Throws a SecurityFormatException if found not to be valid.
        /// </summary>
        public void CheckValid()
        {
            // The Id must be present and non-empty because the signature reference is built from
            // it.
            if (Id == null || Id.Length == 0)
            {
                throw new SecurityFormatException(Resources.AssertionIDAttributeMissing);
            }
            // An authentication method without an instant is rejected; a null method skips this
            // check.
            if (_authenticationMethod != null && DateTime.Equals(_authenticationInstant, DateTime.MinValue))
            {
                throw new SecurityFormatException(Resources.AuthenticationInstantMissing);
            }
            if (_conditions == null)
            {
                throw new SecurityFormatException(Resources.ConditionsMissing);
            }
            else
            {
                // Delegates the detailed checks to the Conditions object, which may throw its own
                // SecurityFormatException.
                _conditions.CheckValid();
            }
            if (_subject == null && _subject == null)
            {
                throw new SecurityFormatException(Resources.SubjectMissing);
            }
            if (_subject != null)
            {
                _subject.CheckValid();
            }
            if (_subject != null)
            {
                _subject.CheckValid();
            }
            if (_subject != null && _subject != null && !_subject.Equals(_subject))
            {
                throw new SecurityFormatException(string.Format(
                                                       Resources.SubjectXmlError,
                                                       SAMLConstants.ElementNames.AuthenticationStatement,
                                                       SAMLConstants.ElementNames.AttributeStatement,
                                                       SAMLConstants.ElementNames.Subject));
            }
            // The issuer is null only after Clear when a load did not reach the Issuer attribute,
            // or when it was set so.
            if (_tokenIssuer == null)
            {
                throw new SecurityFormatException(Resources.IssuerMissing);
            }
        }

        // From Object
        public override bool Equals(SecurityToken token)
        {
            // Two tokens are equal when both are TfSubIdSaml and their Ids match; no other field
            // is compared.
            if (token == null) return false;
            if (!(token is TfSubIdSaml)) return false;
            return Id == token.Id;
        }

        /// <summary>
        /// Load this token from its &lt;saml:Assertion&gt; XmlElement
        /// </summary>
        /// <param name="element">The &lt;saml:Assertion&gt; element of an Tf token</param>
        public override void LoadXml(XmlElement element)
        {
            // Resets the fields first so nothing from an earlier load survives; _key and the
            // version fields are left as they were.
            Clear();
            // The check follows Clear, so a null element still wipes the token before the
            // exception.
            if (element == null) throw new ArgumentNullException("element");
            element.Normalize();

            // Confirms the element is a saml:Assertion before anything is copied or verified.
            SamlUtilities.VerifySamlXmlElement(element, "element", SAMLConstants.ElementNames.Assertion);

            XmlDocument doc = new XmlDocument(element.OwnerDocument.NameTable);
            // next workaround a bug in framework, for now
            // make a copy of the element and add it to its document so that
            // getXML can work.  A it not happy if element.OwnerDocument
            // does not have an XmlElement. This may set up a recursion if
            // this element goes round again.
            _samlTokenElement = (XmlElement)doc.ImportNode(element, true);
            doc.AppendChild(_samlTokenElement);
            // end workaround
            if (!VerifyAssertionSignature(element)) {
                // The signature is verified before any attribute is read, so an unsigned or
                // tampered assertion never fills the fields.
                throw new CryptographicException(Resources.InvalidSubIdSamlSignature);
            }
            // Only AssertionID becomes the Id; VerifyAssertionSignature has already required the
            // signature reference to match it.
            Id = SamlUtilities.GetRequiredAttribute(SAMLConstants.AttributeNames.AssertionID, element);
            _tokenIssuer = SamlUtilities.GetRequiredAttribute(SAMLConstants.AttributeNames.Issuer, element);
            // Converted to local time, matching the DateTime.Now values the constructors use.
            _issueInstant = SamlUtilities.GetRequiredUTCDateTimeAttributeAsLocalTime(SAMLConstants.AttributeNames.IssueInstant, element);
            _majorVersion = Convert.ToInt32(SamlUtilities.GetRequiredAttribute(SAMLConstants.AttributeNames.MajorVersion, element));
            _minorVersion = Convert.ToInt32(SamlUtilities.GetRequiredAttribute(SAMLConstants.AttributeNames.MinorVersion, element));
            // Both numbers must be 1; for example MajorVersion 1 with MinorVersion 0 throws.
            if (_majorVersion != 1 || _minorVersion != 1)
            {
                throw new SecurityFormatException("Only SAML version 1.1 is supported.");
            }
            // Only the first Conditions and the first AuthenticationStatement are read; missing
            // ones are not reported here but by CheckValid or later use.
            bool authenticationStatementLoaded = false;
            bool conditionsLoaded = false;
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement)
                {
                    // Elements outside the SAML namespace are skipped unless named Key, so the
                    // unqualified Key that GetXml writes is still read, and the dsig Signature
                    // child is ignored.
                    if (node.LocalName != "Key" && node.NamespaceURI != SAMLConstants.NamespaceURI)
                    {
                        continue;
                    }

                    switch (node.LocalName)
                    {
                        case SAMLConstants.ElementNames.Conditions:
                        if (!conditionsLoaded)
                        {
                            _conditions = new SamlConditions((XmlElement)node);
                            conditionsLoaded = true;
                        }
                        break;
                        case SAMLConstants.ElementNames.AuthenticationStatement:
                        if (!authenticationStatementLoaded)
                        {
                            LoadSamlAuthenticationStatementXml((XmlElement)node);
                            authenticationStatementLoaded = true;
                        }
                        break;
                        case "Key":
                        {
                            try
                            {
                                // Rebuilds an AES-128 key from the base64 text; text that is not
                                // valid base64 raises FormatException, which propagates.
                                _key = (SymmetricKeyAlgorithm)KeyAlgorithm.Create("AES128");
                                _key.KeyBytes = Convert.FromBase64String(node.InnerText);
                            }
                            catch (FormatException e)
                            {
                                throw e;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the subject into this token
        /// </summary>        
        /// <param name="element">authenticationstatement to be loaded into this token.</param>
        protected virtual void LoadSamlAuthenticationStatementXml(XmlElement element)
        {
            // Both attributes are required; their absence is reported by SamlUtilities.
            _authenticationMethod = SamlUtilities.GetRequiredAttribute(SAMLConstants.AttributeNames.AuthenticationMethod, element);
            _authenticationInstant = SamlUtilities.GetRequiredUTCDateTimeAttributeAsLocalTime(SAMLConstants.AttributeNames.AuthenticationInstant, element);
            bool subjectLoaded = false;
            foreach (XmlNode node in element.ChildNodes)
            {
                // Children outside the SAML namespace are ignored, and only the first Subject
                // counts.
                if (node is XmlElement && node.NamespaceURI == SAMLConstants.NamespaceURI)
                {
                    switch (node.LocalName)
                    {
                        case SAMLConstants.ElementNames.Subject:
                        if (!subjectLoaded)
                        {
                            // The subject's name identifier and lifetime replace the token's own,
                            // so SubId, Ttl (non-POST) and IsCurrent reflect the loaded subject.
                            _subject = LoadSamlSubjectXml((XmlElement)node);
                            _nameIdentifier = _subject.NameIdentifier;
                            _lifetime = _subject.LifeTime;
                            subjectLoaded = true;
                        }
                        break;
                    }
                }
            }
            // A statement with no SAML Subject child fails loading.
            if (!subjectLoaded)
            {
               throw SamlUtilities.ElementMissing(SAMLConstants.ElementNames.Subject, element);
            }
            if (_subject == null)
            {
                throw new SecurityFormatException(Resources.SamlSubjectNameMissing);
            }
        }

        /// <summary>
        /// Loads a subject from its &lt;saml:Subject&gt; element.
        /// </summary>
        /// <param name="element">the XmlElement to process</param>
        /// <returns>SamlSubject</returns>
        /// <exception cref="ArgumentNullException">If document is null</exception>
        /// <exception cref="SecurityFormatException">If the subject is bad</exception>
        public virtual SubIdSamlSubject LoadSamlSubjectXml(XmlElement element)
        {
            // Virtual so a subclass can build a different subject from the same element; the POST
            // flag decides how the subject reads it.
            return new SubIdSamlSubject(element, _samlPost);
        }

        /// <summary>
        /// Resets everything LoadXml refills; the key and version fields are not touched.
        /// </summary>
        private void Clear()
        {
            _samlTokenElement = null;
            _authenticationInstant = DateTime.MinValue;
            _authenticationMethod = null;
            _conditions = null;
            _tokenIssuer = null;
            _issueInstant = DateTime.MinValue;
            _subject = null;
            _nameIdentifier = null;
            _lifetime = null;
        }

        private XmlElement GetAuthenticationStatementXml(XmlDocument document)
        {
            XmlElement element = SamlUtilities.CreateSamlElement(document, SAMLConstants.ElementNames.AuthenticationStatement);
            // Uses whatever method is current, the unspecified-method default for constructed
            // tokens.
            element.SetAttribute(SAMLConstants.AttributeNames.AuthenticationMethod, _authenticationMethod);
            element.SetAttribute(SAMLConstants.AttributeNames.AuthenticationInstant, _authenticationInstant.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
            // Each call builds a fresh subject from the current name identifier and lifetime.
            element.AppendChild(GetSamlSubject().GetXml(document));
            return element;
        }

        /// <summary>
        /// Return the SAML Subject for AuthenticationStatement
        /// </summary>
        /// <returns></returns>
        public SubIdSamlSubject GetSamlSubject()
        {
            // The confirmation method is always sender-vouches, and the result overwrites
            // _subject, replacing any previously loaded subject.
            string confirmationMethod = SAMLConstants.Uris.ConfirmationMethodSenderVouches;
            _subject = new SubIdSamlSubject(confirmationMethod, _nameIdentifier, _lifetime, _samlPost);
            return _subject;
        }

        /// <summary>
        /// Use this to be able to reasonablely place this token in a hashed set.
        /// </summary>
        /// <returns>a hashcode</returns>
        public override int GetHashCode()
        {
            // Matches Equals by hashing only the Id.
            return Id.GetHashCode();
        }

        // From ISigningSecurityToken interface
        /// <summary>
        /// Indicates if this token is current.
        /// </summary>
        public override bool IsCurrent
        {
            get
            {
                // Depends on _lifetime, which the constructors set and LoadXml takes from the
                // subject.
                return _lifetime.IsCurrent;
            }
        }

        // From IEncryptionSecurityToken interface
        /// <summary>
        /// Returns the key associated with this token
        /// </summary>
        public override KeyAlgorithm Key
        {
            get
            {
                // Null for tokens built with the POST constructor.
                return _key;
            }
        }

        /// <summary>
        /// Returns if this token supports data encryption
        /// </summary>
        public override bool SupportsDataEncryption
        {
            get { return true; }
        }

        /// <summary>
        /// Returns if this token supports digital signatures
        /// </summary>
        public override bool SupportsDigitalSignature
        {
            get { return true; }
        }

        /// <summary>
        /// KeyBytes returns the raw bytes of the key associated
        /// with this token.
        /// </summary>
        public byte[] KeyBytes
        {
            get
            {
                // Reads through _key, so it needs a token that has a key.
                return _key.KeyBytes;
            }
        }

        /// <summary>
        /// AssertionID returns the Saml AssertionID for this
        /// SAML token.
        /// </summary>
        public string AssertionID
        {
            get
            {
                return Id;
            }
        }        

        /// <summary>
        /// Signs a copy of the assertion and then moves the resulting Signature back into the
        /// original element.
        /// </summary>
        private void SignAssertion(XmlElement assertionElement)
        {
            // Exactly one certificate must match the subject distinguished name, otherwise
            // GetCertificate throws.
            X509Certificate2 cert = GetCertificate(_storeLocation,
                                                   _storeName,
                                                   X509FindType.FindBySubjectDistinguishedName,
                                                   _certificateSubject);
            // In its own document the assertion is the document element, so the "#Id" reference
            // resolves to it.
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.AppendChild(doc.ImportNode(assertionElement, true));
            SignedXml signedXml = new SignedXml(doc);
            signedXml.SigningKey = cert.PrivateKey;

            // The enveloped transform leaves the Signature element out of the digest, so appending
            // it inside the assertion afterwards does not change what was signed.
            Reference reference = new Reference("#" + Id);
            XmlDsigEnvelopedSignatureTransform envelop = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(envelop);
            SignedInfo signedInfo = signedXml.SignedInfo;
            signedInfo.AddReference(reference);
            //http://support.microsoft.com/default.aspx?scid=kb;EN-US;895038
            signedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            KeyInfo keyInfo = new KeyInfo();
            // The KeyInfo carries the certificate, issuer and serial, subject name and, when
            // present, subject key identifier; GetCertificateFromKeyInfo tries these same hints.
            KeyInfoX509Data iss = new KeyInfoX509Data(cert);

            X509IssuerSerial issuer = new X509IssuerSerial();
            issuer.IssuerName = cert.IssuerName.Name; 
            issuer.SerialNumber = cert.SerialNumber;
            iss.AddIssuerSerial(issuer.IssuerName,issuer.SerialNumber);

            iss.AddSubjectName(_certificateSubject);

            // Certificates without a Subject Key Identifier extension simply omit that hint.
            if (cert.Extensions["Subject Key Identifier"] != null)
            {
                X509SubjectKeyIdentifierExtension sbjKeyExtension = (X509SubjectKeyIdentifierExtension)cert.Extensions["Subject Key Identifier"];
                iss.AddSubjectKeyId(sbjKeyExtension.SubjectKeyIdentifier);
            }

            keyInfo.AddClause(iss);
            signedXml.KeyInfo = keyInfo;
            signedXml.ComputeSignature();
            XmlElement xe = signedXml.GetXml();
            // The signature element belongs to the copy's document, so it is imported into the
            // assertion's own document before appending.
            assertionElement.AppendChild(assertionElement.OwnerDocument.ImportNode(xe, true));

            if (assertionElement.FirstChild is XmlDeclaration)
            {
                assertionElement.RemoveChild(assertionElement.FirstChild);
            }
        }

        private bool VerifyAssertionSignature(XmlElement assertionElement)
        {
            SignedXml signedXml = null;
            XmlNodeList nodeList = null;
            bool v = false;
            // Verification also works on a copy whose root is the assertion, mirroring how the
            // signature was produced.
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.ImportNode(assertionElement, true));

            signedXml = new SignedXml(doc);

            XmlElement root = doc.DocumentElement;
            XmlElement signatureElement = null;
            nodeList = root.ChildNodes;
            // Takes the first dsig Signature that is a direct child of the assertion; none means
            // failure.
            foreach (XmlNode child in nodeList)
            {
                if (child is XmlElement && child.LocalName == "Signature" && child.NamespaceURI == SignedXml.XmlDsigNamespaceUrl)
                {
                    signatureElement = (XmlElement)child;
                    break;
                }
            }
            if (signatureElement == null)
            {
                return false;
            }

            signedXml.LoadXml(signatureElement);            

            // Exactly one reference is accepted, so a signature that also covers other content is
            // rejected.
            if (signedXml.SignedInfo.References.Count != 1)
            {
                return false;
            }
            Reference reference = (Reference)signedXml.SignedInfo.References[0];
            string assertionId = root.GetAttribute(SAMLConstants.AttributeNames.AssertionID);
            // The reference must be "#" plus the assertion's own AssertionID.
            if (assertionId == null || assertionId.Length == 0 || reference.Uri != "#" + assertionId)
            {
                return false;
            }
            // The id lookup must resolve to the root itself, so the assertion needs an Id, id or
            // ID attribute equal to its AssertionID, as GetXml writes.
            if (!object.ReferenceEquals(signedXml.GetIdElement(doc, assertionId), root))
            {
                return false;
            }

            // The signer's certificate is taken from the local store found through the KeyInfo
            // hints, not from certificate bytes carried in the message.
            X509Certificate2 cert = GetCertificateFromKeyInfo(signedXml.KeyInfo);

            // With true only the signature value is checked; certificate chain and validity are
            // not evaluated here, so acceptance depends on the certificate being found in the
            // configured store.
            v = signedXml.CheckSignature(cert, true);
            return v;
        }

        /// <summary>
        /// Requires exactly one match; zero or several raise CryptographicException naming the
        /// value and find type, and the store is closed either way.
        /// </summary>
        private X509Certificate2 GetCertificate(StoreLocation sl, StoreName sn, X509FindType ft, string value)
        {
            X509Store store = null;

            try
            {
                store = new X509Store(sn, sl);
                store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection certificates = store.Certificates.Find(ft, value, false);
                if (certificates.Count != 1)
                {
                    throw new CryptographicException(string.Format(
                        "Certificate for {1}: '{0}' could not be found.",
                        value,
                        Enum.GetName(typeof(X509FindType), ft)));
                }
                return certificates[0];
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
            }
        }

        /// <summary>
        /// Tries subject key identifiers, then embedded certificates by thumbprint, then issuer and
        /// serial, then subject names, returning the first hit; no hit throws.
        /// </summary>
        private X509Certificate2 GetCertificateFromKeyInfo(KeyInfo ki)
        {
            X509Store store = new X509Store(_storeName, _storeLocation);

            try
            {
                store.Open(OpenFlags.OpenExistingOnly);

                // Each KeyInfo clause is cast to KeyInfoX509Data, so a clause of another type
                // raises InvalidCastException.
                foreach (KeyInfoX509Data x509Data in ki)
                {
                    if (x509Data.SubjectKeyIds != null)
                    {
                        foreach (byte[] ski in x509Data.SubjectKeyIds)
                        {
                            // Keeps the last 20 bytes of each identifier: a 22-byte value yields
                            // bytes 2 to 21, and one shorter than 20 bytes makes Array.Copy throw.
                            byte[] shortKeyId = new byte[20];
                            Array.Copy(ski, (ski.GetLength(0) - 20), shortKeyId, 0, 20);
                            // Wrapping the bytes in the extension gives the hex string form that
                            // FindBySubjectKeyIdentifier searches with.
                            X509SubjectKeyIdentifierExtension extension = new X509SubjectKeyIdentifierExtension(shortKeyId, true);
                            X509Certificate2Collection certColl = store.Certificates.Find(X509FindType.FindBySubjectKeyIdentifier, extension.SubjectKeyIdentifier, false);

                            if (certColl.Count > 0)
                            {
                                return certColl[0];
                            }
                        }
                    }

                    if (x509Data.Certificates != null)
                    {
                        foreach (X509Certificate2 cert in x509Data.Certificates)
                        {
                            X509Certificate2Collection certColl = store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false);
                            if (certColl.Count > 0)
                            {
                                return certColl[0];
                            }
                        }
                    }

                    if (x509Data.IssuerSerials != null)
                    {
                        foreach (X509IssuerSerial issuerSerial in x509Data.IssuerSerials)
                        {
                            // Searches by issuer distinguished name first, falls back to the
                            // looser issuer-name match, then narrows by serial number.
                            X509Certificate2Collection certColl = store.Certificates.Find(X509FindType.FindByIssuerDistinguishedName, issuerSerial.IssuerName, false);
                            if (certColl.Count < 1)
                            {
                                certColl = store.Certificates.Find(X509FindType.FindByIssuerName, issuerSerial.IssuerName, false);
                            }

                            certColl = certColl.Find(X509FindType.FindBySerialNumber, issuerSerial.SerialNumber, false);
                            if (certColl.Count > 0)
                            {
                                return certColl[0];
                            }
                        }
                    }

                    if (x509Data.SubjectNames != null)
                    {
                        foreach (string subjectName in x509Data.SubjectNames)
                        {
                            // Tries an exact distinguished-name match before the looser
                            // subject-name match.
                            X509Certificate2Collection certColl = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, subjectName, false);
                            if (certColl.Count > 0)
                            {
                                return certColl[0];
                            }
                            certColl = store.Certificates.Find(X509FindType.FindBySubjectName, subjectName, false);
                            if (certColl.Count > 0)
                            {
                                return certColl[0];
                            }

                        }
                    }
                }
                throw new CryptographicException("Unable to locate certificate for KeyInfo clause");
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Returns the sub-id Sso token specific signature.
        /// </summary>
        /// <returns>The base 64 encoded SubId signature</returns>
        public string GetBase64EncodedSubIdSignature()
        {
            // Produces an RSA SHA-1 signature over the UTF-8 bytes of SubId, using a certificate
            // separate from the one that signs the assertion.
            X509Certificate2 subIdCertificate = GetSubIdCertificate();

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            // Copies the private key parameters through their XML form, which requires the
            // certificate's private key to be exportable.
            rsa.FromXmlString(subIdCertificate.PrivateKey.ToXmlString(true));

            byte[] signature = rsa.SignData(Encoding.UTF8.GetBytes(SubId), new SHA1CryptoServiceProvider());

            return System.Convert.ToBase64String(signature);
        }

        private X509Certificate2 GetSubIdCertificate()
        {
            X509Store store = null;
            try
            {
                store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.OpenExistingOnly);
                // The app setting TsaSubIdCertSubject names the certificate; without it the
                // built-in subject name is used.
                string minerexCertSubject = ConfigurationManager.AppSettings["TsaSubIdCertSubject"] == null ? "TSA SubId SSO" : ConfigurationManager.AppSettings["TsaSubIdCertSubject"];


                // FindBySubjectName matches on part of the name, and anything other than exactly
                // one match raises CryptographicException.
                X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindBySubjectName, minerexCertSubject, false);
                if (certificates.Count != 1)
                {
                    throw new CryptographicException(string.Format("Certificate for {0} could not be found.", minerexCertSubject));
                }
                return certificates[0];
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
            }
        }
    }

    #endregion
}
