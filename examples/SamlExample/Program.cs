using System;
using System.Xml;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Cryptography;
using Microsoft.Web.Services3.Security.Tokens;
using Minerex.Financial.Security.Principal;
using Minerex.Financial.Security.WebServices.Security.Token.TFSaml;

/// <summary>
/// Does the WSE host's part through the stand-in: issues a SAML token for a user, signs it with the
/// key of a token the manager has cached, and loads it back through the manager.
/// </summary>
static class Program
{
	static TFSamlToken Issue(string user)
	{
		StsIdentity identity = new StsIdentity { Name = user, AuthenticationType = "password", Token = "token-of-" + user, ExpiryDateTime = DateTime.UtcNow.AddHours(1) };
		SymmetricKeyAlgorithm proofKey = (SymmetricKeyAlgorithm)KeyAlgorithm.Create("AES128");
		proofKey.GenerateKey();
		RequestSecurityToken request = new RequestSecurityToken { AppliesTo = new AppliesTo(new Uri("http://orders.example/service")) };
		return new TFSamlToken(proofKey, request, new Uri("http://sts.example/issuer"), new UsernameToken { Principal = new StsPrincipal(identity) });
	}

	static void Main()
	{
		SecurityTokenManager manager = SecurityTokenManager.GetSecurityTokenManagerByTokenType(SAMLConstants.KeyIdentifier.SAMLAssertionValueType);
		TFSamlToken issuerToken = Issue("sts");
		manager.CacheSecurityToken(issuerToken);

		TFSamlToken token = Issue("alice");
		XmlDocument document = new XmlDocument();
		document.AppendChild(token.GetXml(document));
		new MessageSignature(document).ComputeSignature(token.Id, issuerToken);
		Console.WriteLine(document.OuterXml);

		SecurityToken loaded = manager.LoadTokenFromXml(document.DocumentElement);
		Console.WriteLine("Loaded token {0} for {1}", loaded.Id, loaded.Principal.Identity.Name);
	}
}
