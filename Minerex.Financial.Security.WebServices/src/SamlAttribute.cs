using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Principal;
using System.Xml;

using Microsoft.Web.Services3.Security.Tokens;

namespace Minerex.Financial.Security.WebServices.Security.Token.TFSaml
{
    /// <summary>
    /// A saml:Attribute: a name in a namespace with one or more values.
    /// </summary>
    public class SamlAttribute
    {
        private readonly string _attributeName;
        private readonly string _attributeNamespace;
        private readonly List<string> _values;

        public SamlAttribute(string attributeName, string attributeNamespace, List<string> values)
        {
            _attributeName = attributeName;
            _attributeNamespace = attributeNamespace;
            _values = values;
        }

        public string AttributeName
        {
            get { return _attributeName; }
        }

        public string AttributeNamespace
        {
            get { return _attributeNamespace; }
        }

        public List<string> AttributeValue
        {
            get { return _values; }
        }

        public XmlElement GetXml(XmlDocument document)
        {
            XmlElement attribute = SamlUtilities.CreateSamlElement(document, SAMLConstants.ElementNames.Attribute);
            attribute.SetAttribute(SAMLConstants.AttributeNames.AttributeName, _attributeName);
            attribute.SetAttribute(SAMLConstants.AttributeNames.AttributeNamespace, _attributeNamespace);
            foreach (string value in _values)
            {
                XmlElement valueElement = SamlUtilities.CreateSamlElement(document, SAMLConstants.ElementNames.AttributeValue);
                valueElement.InnerText = value;
                attribute.AppendChild(valueElement);
            }
            return attribute;
        }
    }

    /// <summary>
    /// The federation group attribute, with the group as its one value.
    /// </summary>
    public class SamlGroupAttribute : SamlAttribute
    {
        public SamlGroupAttribute(string group)
            : base(SAMLConstants.SamlAttributeNames.Group, SAMLConstants.SamlAttributeUris.Group, new List<string> { group })
        {
        }
    }

    /// <summary>
    /// Attributes keyed by namespace + "#" + name, in the order they were added; enumerating gives
    /// DictionaryEntry items whose Value is the SamlAttribute.
    /// </summary>
    public class ReadOnlySamlAttributeCollection : IEnumerable
    {
        protected readonly OrderedDictionary _attributes;

        public ReadOnlySamlAttributeCollection() : this(new OrderedDictionary())
        {
        }

        internal ReadOnlySamlAttributeCollection(OrderedDictionary attributes)
        {
            _attributes = attributes;
        }

        public int Count
        {
            get { return _attributes.Count; }
        }

        /// <summary>
        /// Null when there is no such attribute.
        /// </summary>
        public SamlAttribute this[string key]
        {
            get { return (SamlAttribute)_attributes[key]; }
        }

        public IEnumerator GetEnumerator()
        {
            return _attributes.GetEnumerator();
        }
    }

    public class SamlAttributeCollection : ReadOnlySamlAttributeCollection
    {
        /// <summary>
        /// A null attribute is skipped; one with the same namespace and name replaces the earlier one.
        /// </summary>
        public void Add(SamlAttribute attribute)
        {
            if (attribute != null)
            {
                _attributes[attribute.AttributeNamespace + "#" + attribute.AttributeName] = attribute;
            }
        }

        public ReadOnlySamlAttributeCollection AsReadOnly()
        {
            return new ReadOnlySamlAttributeCollection(_attributes.AsReadOnly());
        }
    }

    public enum EntitlementType
    {
        Target,
        Blocked
    }

    /// <summary>
    /// Supplies the attributes of a service; the appSettings entry named by the service's address
    /// gives the implementing type.
    /// </summary>
    public interface ISamlAttributeProvider
    {
        SamlAttributeCollection GetSamlAttributes(AppliesTo appliesTo, IPrincipal principal, EntitlementType entitlementType);
    }
}
