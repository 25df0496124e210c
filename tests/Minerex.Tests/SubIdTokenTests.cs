/*
 * Checks that a TfSubIdSaml token carrying a SubId survives a round trip through XML, that a
 * changed token or one whose certificate is missing is refused with a CryptographicException, and
 * that its SubId signature verifies against the test certificate's public key. Every token reaches
 * XML through the Xml helper. It is read back either through the shared manager from
 * SamlTokenTests or through the XML constructor. The last test reads the issuer settings and
 * service-token lookups from the application configuration.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Microsoft.Web.Services3.Addressing;
using Microsoft.Web.Services3.Security.Tokens;
using Minerex.Financial.Security.WebServices.Security.Token.TFSaml;
using Minerex.Financial.Security.WebServices.Security.Token.TFSaml.Configuration;
using Xunit;

namespace Minerex.Tests
{
	/// <summary>
	/// Needs the certificate that tests/install-test-cert puts into the machine stores.
	/// </summary>
	public class SubIdTokenTests
	{
		const string Subject = "CN=Minerex SubId Test";

		/// <summary>
		/// Places the element from GetXml into a fresh document as its root element. Errors raised
		/// by GetXml, such as the missing-certificate case below, come out of this call.
		/// </summary>
		static XmlElement Xml(TfSubIdSaml token)
		{
			XmlDocument document = new XmlDocument();
			document.AppendChild(token.GetXml(document));
			return document.DocumentElement;
		}

		[Fact]
		public void SignedSubIdTokenLoadsBack()
		{
			TfSubIdSaml token = new TfSubIdSaml("S-42", 3600, null, Subject, StoreName.My, StoreLocation.LocalMachine, 600);
			XmlElement xml = Xml(token);

			TfSubIdSaml loaded = (TfSubIdSaml)SamlTokenTests.Manager.LoadTokenFromXml(xml);
			Assert.Equal("S-42", loaded.SubId);
			Assert.Equal(token.KeyBytes, loaded.KeyBytes);
			Assert.Equal(3600, loaded.Ttl);

			// The second token is built without the last constructor argument and read back with
			// the flag set to true, so this test covers both of those overloads.
			TfSubIdSaml post = new TfSubIdSaml("S-43", 300, null, Subject, StoreName.My, StoreLocation.LocalMachine);
			TfSubIdSaml postLoaded = new TfSubIdSaml(Xml(post), true);
			Assert.Equal("S-43", postLoaded.SubId);
			Assert.Equal(300, postLoaded.Ttl);
		}

		[Fact]
		public void AlteredSubIdTokenIsRefused()
		{
			XmlElement xml = Xml(new TfSubIdSaml("S-42", 3600, null, Subject, StoreName.My, StoreLocation.LocalMachine, 600));
			// Changing one attribute after serialization must make loading throw.
			xml.SetAttribute("Issuer", "https://evil.example/saml");
			Assert.Throws<CryptographicException>(() => new TfSubIdSaml(xml, false));

			TfSubIdSaml noCertificate = new TfSubIdSaml("S-42", 3600, null, "CN=No Such Certificate", StoreName.My, StoreLocation.LocalMachine, 600);
			Assert.Throws<CryptographicException>(() => Xml(noCertificate));
		}

		[Fact]
		public void SubIdSignatureVerifiesWithTheCertificate()
		{
			TfSubIdSaml token = new TfSubIdSaml("S-42", 3600, null, Subject, StoreName.My, StoreLocation.LocalMachine, 600);
			byte[] signature = Convert.FromBase64String(token.GetBase64EncodedSubIdSignature());

			X509Store store = new X509Store(StoreName.TrustedPeople, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadOnly);
			// The key comes from TrustedPeople, not My. Indexing with [0] throws if no certificate
			// with this subject name is in that store.
			RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)store.Certificates.Find(X509FindType.FindBySubjectName, "Minerex SubId Test", false)[0].PublicKey.Key;
			Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes("S-42"), new SHA1CryptoServiceProvider(), signature));
		}

		[Fact]
		public void IssuerConfigurationComesFromAppConfig()
		{
			SamlTokenIssuerConfiguration issuer = SamlWebServicesConfiguration.SamlTokenIssuerConfiguration;
			Assert.False(issuer.AllowCachingToken);
			Assert.Equal(600, issuer.TtlInSeconds);
			Assert.Equal("SamlIssuerPolicy", issuer.PolicyName);

			// The three addresses give three outcomes: an X509 token for the test subject, null
			// for an unknown address, and an exception for the third.
			X509SecurityToken service = (X509SecurityToken)issuer.GetServiceToken(new AppliesTo(new Uri("http://orders.example/service")));
			Assert.Equal(Subject, service.Certificate.Subject);
			Assert.Null(issuer.GetServiceToken(new AppliesTo(new Uri("http://unknown.example/service"))));
			Assert.Throws<CryptographicException>(() => issuer.GetServiceToken(new AppliesTo(new Uri("http://missing.example/service"))));
		}
	}
}
