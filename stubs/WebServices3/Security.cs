// Part of the stand-in for Microsoft WSE 3.0 (Microsoft.Web.Services3); see SecurityToken.cs.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.Web.Services3.Security.Cryptography;
using Microsoft.Web.Services3.Security.Tokens;

namespace Microsoft.Web.Services3.Security
{
	public class SecurityFormatException : Exception
	{
		public SecurityFormatException(string message) : base(message)
		{
		}
	}

	public class SecurityFault : Exception
	{
		public static readonly XmlQualifiedName FailedCheckCode = new XmlQualifiedName("FailedCheck", SecurityTokenReference.NamespaceURI);

		public SecurityFault(string message, XmlQualifiedName code) : this(message, code, null)
		{
		}

		public SecurityFault(string message, XmlQualifiedName code, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class KeyIdentifier
	{
		public KeyIdentifier(string identifier, string valueType)
		{
			Identifier = identifier;
			ValueType = valueType;
		}

		public string Identifier { get; private set; }

		public string ValueType { get; private set; }
	}

	/// <summary>
	/// A wsse:SecurityTokenReference in a signature's KeyInfo, naming the signing token by its key
	/// identifier.
	/// </summary>
	public class SecurityTokenReference : KeyInfoClause
	{
		public const string NamespaceURI = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

		static SecurityTokenReference()
		{
			// So that a signature's KeyInfo reads the element back as this clause.
			CryptoConfig.AddAlgorithm(typeof(SecurityTokenReference), NamespaceURI + " SecurityTokenReference");
		}

		public SecurityTokenReference()
		{
		}

		public SecurityTokenReference(KeyIdentifier keyIdentifier)
		{
			KeyIdentifier = keyIdentifier;
		}

		public KeyIdentifier KeyIdentifier { get; private set; }

		public override XmlElement GetXml()
		{
			XmlDocument document = new XmlDocument();
			XmlElement reference = document.CreateElement("wsse", "SecurityTokenReference", NamespaceURI);
			XmlElement identifier = document.CreateElement("wsse", "KeyIdentifier", NamespaceURI);
			identifier.SetAttribute("ValueType", KeyIdentifier.ValueType);
			identifier.InnerText = KeyIdentifier.Identifier;
			reference.AppendChild(identifier);
			return reference;
		}

		public override void LoadXml(XmlElement element)
		{
			XmlElement identifier = element["KeyIdentifier", NamespaceURI];
			KeyIdentifier = identifier == null ? null : new KeyIdentifier(identifier.InnerText, identifier.GetAttribute("ValueType"));
		}
	}

	/// <summary>
	/// An enveloped XML signature in a document: the host signs with a token's key and checks with
	/// one. A symmetric key signs and checks HMAC-SHA1.
	/// </summary>
	public class MessageSignature
	{
		private readonly XmlDocument document;
		private readonly SignedXml signedXml;

		public MessageSignature(XmlDocument document)
		{
			this.document = document;
			signedXml = new SignedXml(document);
		}

		public KeyInfo KeyInfo
		{
			get { return signedXml.KeyInfo; }
		}

		public void LoadXml(XmlElement signatureElement)
		{
			signedXml.LoadXml(signatureElement);
		}

		public bool CheckSignature(KeyAlgorithm key)
		{
			SymmetricKeyAlgorithm symmetricKey = key as SymmetricKeyAlgorithm;
			return symmetricKey != null && signedXml.CheckSignature(new HMACSHA1(symmetricKey.KeyBytes));
		}

		/// <summary>
		/// Signs the document's element with the given id by the token's key and appends the
		/// signature to the document element, with a reference to the token as its KeyInfo.
		/// </summary>
		public void ComputeSignature(string id, SecurityToken token)
		{
			Reference reference = new Reference("#" + id);
			reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
			reference.AddTransform(new XmlDsigExcC14NTransform());
			signedXml.AddReference(reference);
			signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
			signedXml.KeyInfo.AddClause(new SecurityTokenReference(token.KeyIdentifier));
			signedXml.ComputeSignature(new HMACSHA1(((SymmetricKeyAlgorithm)token.Key).KeyBytes));
			document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
		}
	}

	/// <summary>
	/// The security header of a SOAP message: the tokens it carries.
	/// </summary>
	public class Security
	{
		private readonly SecurityTokenCollection tokens = new SecurityTokenCollection();

		public SecurityTokenCollection Tokens
		{
			get { return tokens; }
		}
	}
}

namespace Microsoft.Web.Services3
{
	public class SoapContext
	{
		private readonly Security.Security security = new Security.Security();

		/// <summary>
		/// The context of the SOAP call in progress; this host makes no SOAP calls, so there is none.
		/// </summary>
		public static SoapContext Current
		{
			get { return null; }
		}

		public Security.Security Security
		{
			get { return security; }
		}
	}
}

namespace Microsoft.Web.Services3.Security.Cryptography
{
	public abstract class KeyAlgorithm
	{
		/// <summary>
		/// Only AES128, a symmetric key of 16 bytes, is known to this host.
		/// </summary>
		public static KeyAlgorithm Create(string algorithm)
		{
			if (algorithm != "AES128")
				throw new NotSupportedException("Unknown key algorithm: " + algorithm);
			return new SymmetricKeyAlgorithm(16);
		}
	}

	public class SymmetricKeyAlgorithm : KeyAlgorithm
	{
		private readonly int keySize;

		internal SymmetricKeyAlgorithm(int keySize)
		{
			this.keySize = keySize;
		}

		public byte[] KeyBytes { get; set; }

		public void GenerateKey()
		{
			KeyBytes = new byte[keySize];
			using (RandomNumberGenerator random = RandomNumberGenerator.Create())
				random.GetBytes(KeyBytes);
		}
	}
}
