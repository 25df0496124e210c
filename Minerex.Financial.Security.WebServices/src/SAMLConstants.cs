using System;
namespace Minerex.Financial.Security.WebServices.Security.Token.TFSaml
{
	/// <summary>
	/// XML constants used in SAML, recorded here for convenience
	/// </summary>
	public sealed class SAMLConstants {
		/// <summary>Standard prefix used for saml</summary>
		public const string Prefix = "saml";
		/// <summary>Standard namespace URI for wss Saml 1.1 tokens: urn:oasis:names:tc:SAML:1.0:assertion</summary>
		public const string NamespaceURI = "urn:oasis:names:tc:SAML:1.0:assertion";
        /// <summary>Standard prefix used for saml post. Namespace position is different</summary>
        public const string SamlPostPrefix = "samlp";
        /// <summary>Standard namespace URI for SAML Post response</summary>
        public const string SamlPostNamespaceURI = "urn:oasis:names:tc:SAML:1.0:protocol";
		/// <summary>
		/// The private constructor and the sealed modifier mean this class is never instantiated or
		/// derived from; it only groups constants. Because these are const fields, their values are
		/// copied into each calling assembly at compile time. Changing a value therefore only takes
		/// effect in callers after they are rebuilt.
		/// </summary>
		private SAMLConstants() {}

		/// <summary>
		/// Names of attributes in SAML XML. Note since these are attributes there is no
		/// element or namespace URI naming. These are local names only.
		/// </summary>
		public class SamlAttributeNames {
			/// <summary>Username attribute</summary>
			public const string Username = "username";
			/// <summary>Group attribute</summary>
			public const string Group = "group";
			/// <summary>TFToken attribute</summary>
			public const string TFToken = "tfSecurityToken";
			/// <summary>
			/// This class is never instantiated; it only carries constants. Its values are
			/// unqualified attribute local names, so a match depends only on the exact string and
			/// its case, never on a namespace.
			/// </summary>
			private SamlAttributeNames() {}

		    /// <summary>
		    /// Names of attributes in the identity.
		    /// </summary>
		    public class TfIdentity
		    {

		        /// <summary>TFToken attribute</summary>
		        public const string Token = "Token";

		        /// <summary>SubId attribute</summary>
		        public const string SubId = "SubId";

		        /// <summary>Name attribute</summary>
		        public const string Name = "Name";

		        /// <summary>AuthenticationType attribute</summary>
		        public const string AuthenticationType = "AuthenticationType";

		        /// <summary>ExpiryTimeStamp attribute</summary>
		        public const string ExpiryTimeStamp = "ExpiryTimeStamp";

                /// <summary>AccountDisabled attribute</summary>
                public const string AccountDisabled = "AccountDisabled";

                /// <summary>AccountLocked attribute</summary>
                public const string AccountLocked = "AccountLocked";

                /// <summary>IsValid attribute</summary>
                public const string IsValid = "IsValid";

                /// <summary>PasswordExpired attribute</summary>
                public const string PasswordExpired = "PasswordExpired";

                /// <summary>PasswordExpiring attribute</summary>
                public const string PasswordExpiring = "PasswordExpiring";

                /// <summary>PasswordExpiryDays attribute</summary>
                public const string PasswordExpiryDays = "PasswordExpiryDays";

                /// <summary>PasswordMustChange attribute</summary>
                public const string PasswordMustChange = "PasswordMustChange";

		        /// <summary>
		        /// This type has the same simple name as SamlAttributeUris.TfIdentity. Code that
		        /// uses both must qualify it through its outer class. Its values are local names,
		        /// compared exactly and with case, so renaming one breaks reading of identities
		        /// written under the old name.
		        /// </summary>
		        private TfIdentity()
		        {
		        }
		    }
		}

        /// <summary>
		/// URIs for 'well-known' SAML attributes
		/// </summary>
		public class SamlAttributeUris {
			/// <summary>Federation GROUP attribute</summary>
			public const string Group = "http://schemas.xmlsoap.org/ws/2004/01/Federation/group";
			/// <summary>Federation USERNAME attribute</summary>
			public const string Username = "http://schemas.xmlsoap.org/ws/2004/01/Federation/username";
            /// <summary>Federation TFToken attribute</summary>
            public const string TFtoken = "http://security.schemas.example/TFSecurityToken/2007-01-25/";
            /// <summary>Federation SubId attribute</summary>           
            public const string TFSubId = "http://security.schemas.example/Principal/2007-01-25/#SubId";
			/// <summary>
			/// This class is never instantiated; it only carries constants. Unlike the local names
			/// above, these are complete URIs. They are compared as whole strings, so even a
			/// trailing slash is part of the value and must match exactly.
			/// </summary>
			private SamlAttributeUris() {}

		    /// <summary>
		    /// Attribute Uris for the identity class.
		    /// </summary>
		    public class TfIdentity
		    {
                /// <summary>Property namespace for TF Session Token</summary>
                public const string PrincipalNamespace = "http://security.schemas.example/Principal/2007-01-25/";
		        /// <summary>
		        /// PrincipalNamespace is the same text as SamlAttributeUris.TFSubId without its
		        /// trailing "#SubId" fragment, so TFSubId equals PrincipalNamespace + "#SubId". If
		        /// one of them changes, the other must change too, or the SubId URI will no longer
		        /// sit under the principal namespace.
		        /// </summary>
		        private TfIdentity()
		        {
		        }
		    }
		}

		/// <summary>
		/// Well-known names in SAML XML. Note these are uris. There is no element name, so
		/// when specifying attributes these must be qualified as an element in some other
		/// namespace.
		/// </summary>
		public class Uris {
			/// <summary>Authentication method uri for Kerberos (Microsoft specific)</summary>
			public const string AuthenticationMethodKerberos = "urn:ietf:rfc:1510";
			/// <summary>Authentication method uri for Authentication Methods uri</summary>
			public const string AuthenticationMethodPassword = "urn:oasis:names:tc:SAML:1.0:am:password";
			/// <summary>Authentication method uri for Authentication Methods uri</summary>
			public const string AuthenticationMethodX509PublicKey = "urn:oasis:names:tc:SAML:1.0:am:X509-PKI";
			/// <summary>Authentication method uri for Authentication Methods uri</summary>
			public const string AuthenticationMethodPGPPublicKey = "urn:oasis:names:tc:SAML:1.0:am:PGP";
			/// <summary>Authentication method uri for Authentication Methods uri</summary>
			public const string AuthenticationMethodSPKI = "urn:oasis:names:tc:SAML:1.0:am:SPKI";
			/// <summary>Authentication method uri for Authentication Methods uri</summary>
			public const string AuthenticationMethodUnspecified = "urn:oasis:names:tc:SAML:1.0:am:unspecified";
			/// <summary>Subject Confirmation Method uri for Confirmation Methods uri</summary>
			public const string ConfirmationMethodHolderOfKey = "urn:oasis:names:tc:SAML:1.0:cm:holder-of-key";
			/// <summary>Subject Confirmation Method uri for Confirmation Methods uri</summary>
			public const string ConfirmationMethodSenderVouches = "urn:oasis:names:tc:SAML:1.0:cm:sender-vouches";
			/// <summary>Format uri for a SAML subject name identifier holding a SubId.</summary>
			public const string FormatSubId = "http://schemas.example/20070607/SAML/Subject/SubId";
		    /// <summary>Profile ID uri for Microsoft SAML 1.1 tokens: microsoft:SAML:1:1</summary>
			public const string ProfileIdMS11 = "microsoft:SAML:1:1";
			/// <summary>
			/// This class is never instantiated; it only carries constants.
			/// AuthenticationMethodKerberos uses an IETF URN rather than the SAML namespace the
			/// other method URIs share, so a prefix test on the SAML URN will not recognise it.
			/// </summary>
			private Uris() {}
		}

		/// <summary>
		/// Names of SAML attributes (XML attributes) internal to SAML itself (not 'well-known'). Note since these are attributes there is no
		/// element or namespace URI naming. These are local names only.
		/// </summary>
		public class AttributeNames {
			/// <summary>AssertionID attribute is the assertion reference identifier.</summary>
			public const string AssertionID = "AssertionID";
			/// <summary>AttributeName attribute</summary>
			public const string AttributeName = "AttributeName";
			/// <summary>AttributeNamespace attribute is the assertion reference identifier.</summary>
			public const string AttributeNamespace = "AttributeNamespace";
			/// <summary>AuthenticationInstant attribute</summary>
			public const string AuthenticationInstant = "AuthenticationInstant";
			/// <summary>AuthenticationMethod attribute</summary>
			public const string AuthenticationMethod = "AuthenticationMethod";
			/// <summary>Format attribute</summary>
			public const string Format = "Format";
			/// <summary>Issuer attribute</summary>
			public const string Issuer = "Issuer";
			/// <summary>IssueInstant attribute</summary>
			public const string IssueInstant = "IssueInstant";
			/// <summary>MajorVersion attribute</summary>
			public const string MajorVersion = "MajorVersion";
			/// <summary>MinorVersion attribute</summary>
			public const string MinorVersion = "MinorVersion";
			/// <summary>NameQualifier attribute</summary>
			public const string NameQualifier = "NameQualifier";
			/// <summary>NotBefore attribute</summary>
			public const string NotBefore = "NotBefore";
			/// <summary>NotOnOrAfter attribute</summary>
			public const string NotOnOrAfter = "NotOnOrAfter";
			/// <summary>IPAddress attribute. Not an SAML standard</summary>
			public const string IPAdress = "IPAddress";
            /// <summary>DNSAddress attribute</summary>
			public const string DNSAddress = "DNSAddress";

            /// <summary>SamlPostResponseID attribute is the response element id.</summary>
			public const string SamlPostResponseId = "ResponseID";            

			/// <summary>StatusCodeValue attribute is the saml POST element id.</summary>
            public const string StatusCodeValue = "Value";
			
			/// <summary>
			/// This class is never instantiated; it only carries constants. These are unqualified
			/// XML attribute names, read from an element without a namespace. Generic values such
			/// as "Value" only mean something on the element they belong to, here StatusCode.
			/// </summary>
			private AttributeNames() {}
		}

		/// <summary>
		/// Names of SAML XML Elements. Note some are element names so
		/// specifying namespace uri is not required, others are from other namespaces.
		/// </summary>
		public class ElementNames {
			/// <summary>Element name for ds:Action</summary>
			public const string Action = "Action";
			/// <summary>Element name for samlp:Advice</summary>
			public const string Advice = "Advice";
			/// <summary>Element name for samlp:Assertion</summary>
			public const string Assertion = "Assertion";
			/// <summary>Element name for samlp:AssertionIDReference</summary>
			public const string AssertionIDReference = "AssertionIDReference";
			/// <summary>Element name for samlp:Attribute</summary>
			public const string Attribute = "Attribute";
			/// <summary>Element name for samlp:AttributeStatement</summary>
			public const string AttributeStatement = "AttributeStatement";
			/// <summary>Element name for samlp:AttributeValue</summary>
			public const string AttributeValue = "AttributeValue";
			/// <summary>Element name for samlp:Audience</summary>
			public const string Audience = "Audience";
			/// <summary>Element name for samlp:AudienceRestrictionCondition</summary>
			public const string AudienceRestrictionCondition = "AudienceRestrictionCondition";
			/// <summary>Element name for samlp:AuthenticationStatement</summary>
			public const string AuthenticationStatement = "AuthenticationStatement";
			/// <summary>Element name for samlp:AuthorityBinding</summary>
			public const string AuthorityBinding = "AuthorityBinding";
			/// <summary>Element name for samlp:AuthorizationDecisionStatement</summary>
			public const string AuthorizationDecisionStatement = "AuthorizationDecisionStatement";
			/// <summary>Element name for samlp:Condition</summary>
			public const string Condition = "Condition";
			/// <summary>Element name for samlp:Conditions</summary>
			public const string Conditions = "Conditions";
			/// <summary>Element name for samlp:ConfirmationMethod</summary>
			public const string ConfirmationMethod = "ConfirmationMethod";
			/// <summary>Element name for samlp:NameIdentifier</summary>
			public const string NameIdentifier = "NameIdentifier";
			/// <summary>Element name for samlp:Profile</summary>
			public const string Profile = "Profile";
			/// <summary>Element name for samlp:Subject</summary>
			public const string Subject = "Subject";
			/// <summary>Element name for samlp:SubjectConfirmation</summary>
			public const string SubjectConfirmation = "SubjectConfirmation";
			/// <summary>Element name for samlp:SubjectConfirmationMethod</summary>
			public const string SubjectConfirmationMethod = "SubjectConfirmationMethod";
			/// <summary>Element name for samlp:SubjectLocality</summary>
			public const string SubjectLocality = "SubjectLocality";
			/// <summary>Element name for samlp:SubjectStatement</summary>
			public const string SubjectStatement = "SubjectStatement";
			/// <summary>Element name for samlp:DoNotCacheCondition</summary>
			public const string DoNotCacheCondition = "DoNotCacheCondition";
			/// <summary>Element name for samlp:SubjectConfirmationData</summary>
			public const string SubjectConfirmationData = "SubjectConfirmationData";
            /// <summary>Element name for samlp:SAMLResponse</summary>
            public const string SamlPostResponse = "Response";
            /// <summary>Element name for samlp:Status</summary>
            public const string SamlPostResponseStatus = "Status";
            /// <summary>Element name for samlp:StatusCode</summary>
            public const string SamlPostResponseStatusCode = "StatusCode";     
			/// <summary>
			/// These are bare local names. A lookup has to pair each one with the right namespace
			/// for a match. Following the two prefixes above, the assertion elements belong with
			/// NamespaceURI, and Response, Status and StatusCode are SAML protocol elements that
			/// belong with SamlPostNamespaceURI. XML names are case-sensitive, so each value must
			/// keep its exact casing.
			/// </summary>
			private ElementNames() {}
		}

		/// <summary>
		/// KeyIdentifier Type names.
		/// </summary>
		public class KeyIdentifier {
            /// <summary>
            /// SAML ValueType of Saml version 1.1 See http://docs.oasis-open.org/wss/oasis-wss-saml-token-profile-1.1#SAMLV1.1
            /// </summary>
            public const string SAMLAssertionValueType = "http://docs.oasis-open.org/wss/oasis-wss-saml-token-profile-1.1#SAMLV1.1";
			/// <summary>
			/// This class is never instantiated. SAMLAssertionValueType must match a ValueType
			/// attribute character for character, including the fragment after "#".
			/// </summary>
			private KeyIdentifier() {}
		}
	}
}
