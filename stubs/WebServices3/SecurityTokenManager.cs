// Part of the stand-in for Microsoft WSE 3.0 (Microsoft.Web.Services3); see SecurityToken.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.Web.Services3.Security.Cryptography;

namespace Microsoft.Web.Services3.Security.Tokens
{
	/// <summary>
	/// The host's part: the token managers listed under microsoft.web.services3/security in the
	/// application's configuration are created once, each through its constructor that takes the
	/// entry's child nodes, and found by the token type they handle.
	/// </summary>
	public abstract class SecurityTokenManager
	{
		private static Dictionary<string, SecurityTokenManager> managers;

		public string DefaultKeyAlgorithm { get; set; }

		public abstract string TokenType { get; }

		public abstract void CacheSecurityToken(SecurityToken token);

		public abstract SecurityToken LoadTokenFromXml(XmlElement element);

		public abstract SecurityToken LoadTokenFromKeyInfo(KeyInfo keyInfo);

		public static SecurityTokenManager GetSecurityTokenManagerByTokenType(string tokenType)
		{
			SecurityTokenManager manager;
			Managers.TryGetValue(tokenType, out manager);
			return manager;
		}

		public static KeyAlgorithm CreateTokenKeyAlgorithm(string tokenType, Type keyAlgorithmType)
		{
			KeyAlgorithm key = KeyAlgorithm.Create(GetSecurityTokenManagerByTokenType(tokenType).DefaultKeyAlgorithm);
			if (!keyAlgorithmType.IsInstanceOfType(key))
				throw new InvalidOperationException("The key algorithm of " + tokenType + " is not a " + keyAlgorithmType.Name);
			return key;
		}

		public static SecurityToken GetTokenFromKeyInfo(KeyInfo keyInfo)
		{
			foreach (SecurityTokenManager manager in Managers.Values)
			{
				SecurityToken token = manager.LoadTokenFromKeyInfo(keyInfo);
				if (token != null)
					return token;
			}
			return null;
		}

		private static Dictionary<string, SecurityTokenManager> Managers
		{
			get
			{
				lock (typeof(SecurityTokenManager))
				{
					if (managers == null)
					{
						// This stub registers only the managers listed in configuration, unlike
						// WSE itself, which also provides built-in managers for its standard token
						// types such as X.509 and username tokens.
						managers = new Dictionary<string, SecurityTokenManager>();
						XmlNode section = (XmlNode)ConfigurationManager.GetSection("microsoft.web.services3");
						if (section != null)
						{
							foreach (XmlElement entry in section.SelectNodes("security/securityTokenManager"))
							{
								Type type = Type.GetType(entry.GetAttribute("type"), true);
								SecurityTokenManager manager = (SecurityTokenManager)Activator.CreateInstance(type, entry.ChildNodes);
								managers[manager.TokenType] = manager;
							}
						}
					}
					return managers;
				}
			}
		}
	}

	public abstract class IssuedTokenManager : SecurityTokenManager
	{
	}

	public interface ISecurityTokenCache
	{
		SecurityToken this[string identifier] { get; }

		void Add(string identifier, SecurityToken token);
	}

	/// <summary>
	/// Keeps at most capacity tokens; adding one more drops the least recently used.
	/// </summary>
	public class MRUSecurityTokenCache : ISecurityTokenCache
	{
		private readonly int capacity;
		private readonly LinkedList<KeyValuePair<string, SecurityToken>> order = new LinkedList<KeyValuePair<string, SecurityToken>>();
		private readonly Dictionary<string, LinkedListNode<KeyValuePair<string, SecurityToken>>> nodes = new Dictionary<string, LinkedListNode<KeyValuePair<string, SecurityToken>>>();

		public MRUSecurityTokenCache(int capacity)
		{
			this.capacity = capacity;
		}

		public SecurityToken this[string identifier]
		{
			get
			{
				lock (order)
				{
					LinkedListNode<KeyValuePair<string, SecurityToken>> node;
					if (identifier == null || !nodes.TryGetValue(identifier, out node))
						return null;
					order.Remove(node);
					order.AddFirst(node);
					return node.Value.Value;
				}
			}
		}

		public void Add(string identifier, SecurityToken token)
		{
			lock (order)
			{
				LinkedListNode<KeyValuePair<string, SecurityToken>> node;
				if (nodes.TryGetValue(identifier, out node))
					order.Remove(node);
				else if (nodes.Count == capacity)
				{
					nodes.Remove(order.Last.Value.Key);
					order.RemoveLast();
				}
				nodes[identifier] = order.AddFirst(new KeyValuePair<string, SecurityToken>(identifier, token));
			}
		}
	}
}
