/*
 * Checks the SAML token support: the manager the host builds from configuration, the XML an issued
 * token writes, how tokens built from other tokens take their validity, and how signed token XML
 * is loaded and verified. OrderAttributeProvider supplies attributes for the orders service.
 * Manager fetches the registered manager by the SAML 1.1 token type, Issue builds a token for a
 * user from a password identity with a fresh AES128 key, and Signed signs that token's XML with
 * another token. The load tests first cache a signer in the shared manager, since loading must
 * find the signer there.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Security.Principal;
using System.Xml;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Cryptography;
using Microsoft.Web.Services3.Security.Tokens;
using Minerex.Financial.Security.Principal;
using Minerex.Financial.Security.WebServices.Security.Token.TF;
using Minerex.Financial.Security.WebServices.Security.Token.TFSaml;
using Minerex.Financial.Security.WebServices.Security.Token.TFSaml.Properties;
using Xunit;

namespace Minerex.Tests
{
	/// <summary>
	/// The attribute provider that the test App.config names for the orders service.
	/// </summary>
	public class OrderAttributeProvider : ISamlAttributeProvider
	{
		/// <summary>
		/// Returns one attribute named after the entitlement type, whose value is the user name
		/// plus "-orders". The issued-token test expects that value under both Target and Blocked.
		/// </summary>
		public SamlAttributeCollection GetSamlAttributes(AppliesTo appliesTo, IPrincipal principal, EntitlementType entitlementType)
		{
			SamlAttributeCollection attributes = new SamlAttributeCollection();
			attributes.Add(new SamlAttribute(entitlementType.ToString(), "http://orders.example/entitlements", new List<string> { principal.Identity.Name + "-orders" }));
			return attributes;
		}
	}

	public class SamlTokenTests
	{
		/// <summary>
		/// Token type URI that selects the SAML 1.1 manager.
		/// </summary>
		const string Saml11 = "http://docs.oasis-open.org/wss/oasis-wss-saml-token-profile-1.1#SAMLV1.1";

		internal static SamlTokenManager Manager
		{
			get { return (SamlTokenManager)SecurityTokenManager.GetSecurityTokenManagerByTokenType(Saml11); }
		}

		internal static TFSamlToken Issue(string user, bool subIdSpecified)
		{
			// SubIdSpecified decides which name the loaded principal gets: SubId when it is true,
			// Name when it is false. Expiry is set one hour ahead in UTC.
			StsIdentity identity = new StsIdentity { Name = user, AuthenticationType = "password", Token = "tok-" + user, SubId = "S-" + user, SubIdSpecified = subIdSpecified, ExpiryDateTime = DateTime.UtcNow.AddHours(1) };
			UsernameToken baseToken = new UsernameToken { Principal = new StsPrincipal(identity) };
			// Each call generates its own key, so every issued token has a distinct key.
			SymmetricKeyAlgorithm key = (SymmetricKeyAlgorithm)KeyAlgorithm.Create("AES128");
			key.GenerateKey();
			RequestSecurityToken request = new RequestSecurityToken { AppliesTo = new AppliesTo(new Uri("http://orders.example/service")) };
			// The base token's principal supplies the subject, authentication method and
			// attributes.
			return new TFSamlToken(key, request, new Uri("http://sts.example/issuer"), baseToken);
		}

		/// <summary>
		/// The token's XML signed by the signing token's key, as the host signs it.
		/// </summary>
		internal static XmlElement Signed(TFSamlToken token, SecurityToken signer)
		{
			XmlDocument document = new XmlDocument();
			// The element is placed in the document before signing, because ComputeSignature
			// locates what it signs by token.Id within that document.
			document.AppendChild(token.GetXml(document));
			new MessageSignature(document).ComputeSignature(token.Id, signer);
			return document.DocumentElement;
		}

		[Fact]
		public void HostCreatesTheManagerFromConfiguration()
		{
			// The manager configured in App.config is expected to default to AES128.
			Assert.Equal("AES128", Manager.DefaultKeyAlgorithm);

			XmlDocument config = new XmlDocument();
			// cacheLimit must be positive, so 0 is refused with the PositiveValue message.
			config.LoadXml("<securityTokenManager><cacheLimit>0</cacheLimit></securityTokenManager>");
			ConfigurationErrorsException error = Assert.Throws<ConfigurationErrorsException>(() => new SamlTokenManager(config.DocumentElement.ChildNodes));
			Assert.StartsWith(string.Format(Resources.PositiveValue, "cacheLimit", 0), error.Message);

			// A keyAlgorithm element without a name attribute is refused.
			config.LoadXml("<securityTokenManager><keyAlgorithm /></securityTokenManager>");
			error = Assert.Throws<ConfigurationErrorsException>(() => new SamlTokenManager(config.DocumentElement.ChildNodes));
			Assert.StartsWith(string.Format(Resources.InvalidAttributeParent, "keyAlgorithm", "name"), error.Message);
		}

		[Fact]
		public void IssuedTokenHoldsConditionsSubjectAndAttributes()
		{
			TFSamlToken token = Issue("alice", false);
			XmlDocument document = new XmlDocument();
			XmlElement xml = token.GetXml(document);
			XmlNamespaceManager ns = new XmlNamespaceManager(document.NameTable);
			ns.AddNamespace("saml", SAMLConstants.NamespaceURI);

			Assert.Equal("http://sts.example/issuer", xml.GetAttribute("Issuer"));
			Assert.Equal("http://orders.example/service", xml.SelectSingleNode("saml:Conditions/saml:AudienceRestrictionCondition/saml:Audience", ns).InnerText);
			// Conditions must carry both time bounds and a DoNotCacheCondition.
			Assert.NotNull(xml.SelectSingleNode("saml:Conditions[@NotBefore and @NotOnOrAfter]/saml:DoNotCacheCondition", ns));
			XmlNode statement = xml.SelectSingleNode("saml:AuthenticationStatement", ns);
			Assert.Equal(SAMLConstants.Uris.AuthenticationMethodPassword, statement.Attributes["AuthenticationMethod"].Value);
			Assert.Equal("alice", statement.SelectSingleNode("saml:Subject/saml:NameIdentifier", ns).InnerText);
			// The subject is confirmed as holder-of-key.
			Assert.Equal(SAMLConstants.Uris.ConfirmationMethodHolderOfKey, statement.SelectSingleNode("saml:Subject/saml:SubjectConfirmation/saml:ConfirmationMethod", ns).InnerText);
			Assert.NotNull(statement.SelectSingleNode("saml:SubjectLocality", ns));
			// The Token attribute carries the identity's token string.
			Assert.Equal("tok-alice", xml.SelectSingleNode("saml:AttributeStatement/saml:Attribute[@AttributeName='Token']/saml:AttributeValue", ns).InnerText);
			Assert.Equal("alice-orders", xml.SelectSingleNode("saml:AttributeStatement/saml:Attribute[@AttributeName='Target']/saml:AttributeValue", ns).InnerText);
			Assert.Equal("alice-orders", xml.SelectSingleNode("saml:AttributeStatement/saml:Attribute[@AttributeName='Blocked']/saml:AttributeValue", ns).InnerText);
		}

		[Fact]
		public void TokenIssuedForATfOrSamlTokenKeepsItsValidity()
		{
			SymmetricKeyAlgorithm key = (SymmetricKeyAlgorithm)KeyAlgorithm.Create("AES128");
			key.GenerateKey();
			RequestSecurityToken request = new RequestSecurityToken { AppliesTo = new AppliesTo(new Uri("http://other.example/")) };
			// created is five minutes in the past. The checks read the 60 as seconds, giving an
			// ExpirationTime of created plus 60 s.
			DateTime created = DateTime.Now.AddMinutes(-5);
			TFSecurityToken tfToken = new TFSecurityToken(new LifeTime(created, 60)) { Principal = new GenericPrincipal(new GenericIdentity("carol"), null) };

			TFSamlToken fromTf = new TFSamlToken(key, request, new Uri("http://sts.example/issuer"), tfToken);
			Assert.Equal(created, fromTf.EffectiveTime);
			Assert.Equal(created.AddSeconds(60), fromTf.ExpirationTime);
			Assert.Equal(SAMLConstants.Uris.AuthenticationMethodUnspecified, fromTf.AuthenticationMethod);
			// A GenericPrincipal gives unspecified authentication and no attributes.
			Assert.Equal(0, fromTf.Attributes.Count);

			TFSamlToken alice = Issue("alice", false);
			TFSamlToken fromSaml = new TFSamlToken(key, request, new Uri("http://sts.example/issuer"), alice);
			// Built from another SAML token, the new token shares that token's Conditions object
			// and keeps its password authentication method.
			Assert.Same(alice.Conditions, fromSaml.Conditions);
			Assert.Equal(SAMLConstants.Uris.AuthenticationMethodPassword, fromSaml.AuthenticationMethod);
		}

		[Fact]
		public void SignedTokenLoadsWithItsPrincipal()
		{
			TFSamlToken signer = Issue("sts", false);
			// The signer is cached first; a signer that was never cached is refused in the next
			// test.
			Manager.CacheSecurityToken(signer);

			TFSamlToken byName = (TFSamlToken)Manager.LoadTokenFromXml(Signed(Issue("alice", false), signer));
			Assert.Equal("alice", byName.Principal.Identity.Name);
			// The principal comes back as an StsIdentity with its token string restored from the
			// attributes.
			Assert.Equal("tok-alice", ((StsIdentity)byName.Principal.Identity).Token);

			TFSamlToken bySubId = (TFSamlToken)Manager.LoadTokenFromXml(Signed(Issue("bob", true), signer));
			// With SubIdSpecified set, the loaded name is the SubId instead of the user name.
			Assert.Equal("S-bob", bySubId.Principal.Identity.Name);
			Assert.Equal("tok-bob", ((StsIdentity)bySubId.Principal.Identity).Token);
			Assert.Same(signer, bySubId.SigningToken);

			// Loading the signer's own signed XML returns the cached instance itself.
			Assert.Same(signer, Manager.LoadTokenFromXml(Signed(signer, signer)));
		}

		[Fact]
		public void UnsignedOrAlteredTokenIsRefused()
		{
			TFSamlToken signer = Issue("sts", false);
			Manager.CacheSecurityToken(signer);

			XmlDocument document = new XmlDocument();
			// XML without a signature is refused with SecurityFault.
			Assert.Throws<SecurityFault>(() => Manager.LoadTokenFromXml(Issue("alice", false).GetXml(document)));

			XmlElement altered = Signed(Issue("alice", false), signer);
			// Changing a signed attribute after signing makes the load fail.
			altered.SetAttribute("Issuer", "http://evil.example/");
			Assert.Throws<SecurityFault>(() => Manager.LoadTokenFromXml(altered));

			TFSamlToken unknownSigner = Issue("other", false);
			// A signer that was never cached in the manager is refused as well.
			Assert.Throws<SecurityFault>(() => Manager.LoadTokenFromXml(Signed(Issue("alice", false), unknownSigner)));
		}
	}
}
