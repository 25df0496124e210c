// Stand-in for Microsoft WSE 3.0 (Microsoft.Web.Services3), which no package registry here serves.
// Only the types and members that the SAML token plug-in, its example and tests call are here.
using System;
using System.Security.Principal;
using System.Xml;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Cryptography;

namespace Microsoft.Web.Services3.Security.Tokens
{
	/// <summary>
	/// Base of every token. A new token gets a unique Id of its own, set without the virtual setter.
	/// </summary>
	public abstract class SecurityToken
	{
		private string id = "SecurityToken-" + Guid.NewGuid().ToString("D");
		private readonly string tokenType;

		protected SecurityToken(string tokenType)
		{
			this.tokenType = tokenType;
		}

		public virtual string Id
		{
			get { return id; }
			set { id = value; }
		}

		public virtual IPrincipal Principal { get; set; }

		public IIdentity Identity
		{
			get { return Principal == null ? null : Principal.Identity; }
		}

		public virtual string TokenType
		{
			get { return tokenType; }
		}

		public virtual KeyIdentifier KeyIdentifier
		{
			get { return new KeyIdentifier(Id, TokenType); }
		}

		public virtual KeyAlgorithm Key
		{
			get { return null; }
		}

		public virtual bool IsCurrent
		{
			get { return true; }
		}

		public virtual bool IsExpired
		{
			get { return false; }
		}

		public virtual bool SupportsDataEncryption
		{
			get { return false; }
		}

		public virtual bool SupportsDigitalSignature
		{
			get { return false; }
		}

		public virtual bool Equals(SecurityToken token)
		{
			return token != null && token.Id == Id;
		}

		public virtual XmlElement GetXml(XmlDocument document)
		{
			throw new NotSupportedException(GetType().Name + " has no XML form in this host.");
		}

		public virtual void LoadXml(XmlElement element)
		{
			throw new NotSupportedException(GetType().Name + " has no XML form in this host.");
		}

		public virtual void VerifySignedTokenXml(XmlElement element, bool throwIfNoSignature)
		{
		}
	}

	/// <summary>
	/// A user's token; the host sets the principal it authenticated.
	/// </summary>
	public class UsernameToken : SecurityToken
	{
		public UsernameToken()
			: base("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#UsernameToken")
		{
		}
	}

	public class X509SecurityToken : SecurityToken
	{
		public X509SecurityToken(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
			: base("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3")
		{
			Certificate = certificate;
		}

		public System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate { get; private set; }
	}

	public interface IIssuedToken
	{
	}

	public interface IDerivableToken
	{
	}
}
