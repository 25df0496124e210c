// Part of the stand-in for Microsoft WSE 3.0 (Microsoft.Web.Services3); see SecurityToken.cs.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Microsoft.Web.Services3.Addressing;
using Microsoft.Web.Services3.Security.Tokens;

namespace Microsoft.Web.Services3.Security.Tokens
{
	public class LifeTime
	{
		public LifeTime(DateTime created, long ttlInSeconds) : this(created, created.AddSeconds(ttlInSeconds))
		{
		}

		public LifeTime(DateTime created, DateTime expires)
		{
			Created = created;
			Expires = expires;
		}

		public DateTime Created { get; private set; }

		public DateTime Expires { get; private set; }

		public bool IsCurrent
		{
			get { return Created <= DateTime.Now && DateTime.Now < Expires; }
		}
	}

	public class AppliesTo
	{
		public AppliesTo(EndpointReference endpointReference)
		{
			EndpointReference = endpointReference;
		}

		public EndpointReference EndpointReference { get; private set; }
	}

	public class RequestSecurityToken
	{
		public AppliesTo AppliesTo { get; set; }
	}

	public class RequestedProofToken
	{
		public byte[] KeyBytes { get; set; }
	}

	public class SecurityTokenCollection : Collection<SecurityToken>
	{
		public SecurityToken this[string id]
		{
			get { return this.FirstOrDefault(token => token.Id == id); }
		}
	}

	public class TrustFault : Exception
	{
		public static readonly XmlQualifiedName InvalidRequestCode = new XmlQualifiedName("InvalidRequest", "http://schemas.xmlsoap.org/ws/2005/02/trust");

		/// <summary>
		/// This stub drops the code argument, unlike WSE, whose trust faults are SOAP faults that
		/// carry the given code.
		/// </summary>
		public TrustFault(string message, XmlQualifiedName code, Exception innerException) : base(message, innerException)
		{
		}
	}
}

namespace Microsoft.Web.Services3.Xml
{
	public class OpenAttributeUriElement
	{
		public OpenAttributeUriElement(Uri value)
		{
			Value = value;
		}

		public Uri Value { get; private set; }
	}

	public interface IXmlElement
	{
	}
}

namespace Microsoft.Web.Services3.Addressing
{
	public class Address : Microsoft.Web.Services3.Xml.OpenAttributeUriElement
	{
		public Address(Uri value) : base(value)
		{
		}
	}

	/// <summary>
	/// An endpoint known by its address; two references to the same address are equal.
	/// </summary>
	public class EndpointReference
	{
		public const string AnonymousAddress = "http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous";

		public EndpointReference(Uri address)
		{
			Address = new Address(address);
		}

		public static implicit operator EndpointReference(Uri address)
		{
			return new EndpointReference(address);
		}

		public Address Address { get; private set; }

		public bool IsAnonymousAddress
		{
			get { return Address.Value.AbsoluteUri == AnonymousAddress; }
		}

		public override bool Equals(object obj)
		{
			EndpointReference other = obj as EndpointReference;
			return other != null && other.Address.Value == Address.Value;
		}

		public override int GetHashCode()
		{
			return Address.Value.GetHashCode();
		}
	}
}

namespace Microsoft.Web.Services3.Design
{
	/// <summary>
	/// Finds a certificate in a store of this machine and hands it out as a token.
	/// </summary>
	public class X509TokenProvider
	{
		private readonly StoreLocation storeLocation;
		private readonly StoreName storeName;
		private readonly string findValue;
		private readonly X509FindType findType;

		public X509TokenProvider(StoreLocation storeLocation, StoreName storeName, string findValue, X509FindType findType)
		{
			this.storeLocation = storeLocation;
			this.storeName = storeName;
			this.findValue = findValue;
			this.findType = findType;
		}

		public SecurityToken GetToken()
		{
			X509Store store = new X509Store(storeName, storeLocation);
			store.Open(OpenFlags.ReadOnly);
			try
			{
				X509Certificate2Collection found = store.Certificates.Find(findType, findValue, false);
				if (found.Count == 0)
					throw new CryptographicException(string.Format("No certificate in {0}/{1} matches {2} '{3}'.", storeLocation, storeName, findType, findValue));
				return new X509SecurityToken(found[0]);
			}
			finally
			{
				store.Close();
			}
		}
	}
}
