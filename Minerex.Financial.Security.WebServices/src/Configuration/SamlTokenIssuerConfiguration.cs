/*
 * Defines the configuration elements that describe how SAML tokens are issued: the per-endpoint
 * service certificates, a policy name, caching and lifetime settings, an authentication service
 * address and the identity-in-attributes switch. The System.Configuration framework fills each
 * element from its own property collection, and the getters read values back through the base
 * indexer. GetServiceToken matches a request's AppliesTo address against the uri of each
 * ServiceTokenConfiguration entry in a ServiceTokenCollection. It then loads that entry's
 * certificate through an X509TokenProvider.
 */
using System;
using System.Configuration;
using System.Security;
using Microsoft.Web.Services3.Addressing;
using Microsoft.Web.Services3.Configuration;
using Microsoft.Web.Services3.Design;
using Microsoft.Web.Services3.Security.Tokens;

namespace Minerex.Financial.Security.WebServices.Security.Token.TFSaml.Configuration
{
    #region Support Configuration Elements

    //Service Token Configuration
    //###############################################################################
    //###############################################################################
    //###############################################################################
    public class SamlTokenIssuerConfiguration : ConfigurationElement
    {

        //member reference serviceTokens
        //<ServiceTokenCollection>
        ConfigurationProperty _serviceTokens = new ConfigurationProperty(
            "serviceTokens", typeof(ServiceTokenCollection), null,
            ConfigurationPropertyOptions.None
        );

        //member reference policy
        ConfigurationProperty _policy = new ConfigurationProperty(
            "policy", typeof(PolicyElement), null,
            ConfigurationPropertyOptions.None
        );

        //member reference allowCachingToken
        ConfigurationProperty _allowCachingToken = new ConfigurationProperty(
            "allowCachingToken", typeof(bool), true,
            ConfigurationPropertyOptions.None
        );

        //member reference ttlInSeconds
        ConfigurationProperty _ttlInSeconds = new ConfigurationProperty(
            "ttlInSeconds", typeof(int), 300,
            ConfigurationPropertyOptions.None
        );

        //member reference authenticationServiceProvider
        ConfigurationProperty _authenticationServiceProvider = new
            ConfigurationProperty("authenticationServiceProvider", typeof(string),
                                 @"http://auth-server.example/DirectoryServices/2006-04-01/WebServices.Public/AuthenticationWebService.asmx"
                                 , ConfigurationPropertyOptions.None);

        //member reference identityInAttributes
        ConfigurationProperty _identityInAttributes = new ConfigurationProperty(
            "identityInAttributes", typeof(bool), true
        );

        //member reference properties
        ConfigurationPropertyCollection _properties =
            new ConfigurationPropertyCollection();

        /// <summary>
        /// The Properties override returns this collection, so only the attributes registered here
        /// are read when the element is deserialized; a property left out of this list is never
        /// filled.
        /// </summary>
        public SamlTokenIssuerConfiguration()
        {
            //add all property references to collection
            this._properties.Add(this._serviceTokens);
            this._properties.Add(this._policy);
            this._properties.Add(this._allowCachingToken);
            this._properties.Add(this._ttlInSeconds);
            this._properties.Add(this._authenticationServiceProvider);
            this._properties.Add(this._identityInAttributes);
        }

        //OVERRIDE: ConfigurationElement.Properties
        //-------------------------------------------------------
        protected override ConfigurationPropertyCollection Properties
        {
            // Replaces the base class's reflection-based property discovery; every base[...]
            // lookup in the getters below resolves against this collection.
            get { return this._properties; }
        }

        public string AuthenticationServiceProvider
        {
            // When the attribute is absent, this yields the default address given where the
            // property is declared.
            get { return ((string)base[this._authenticationServiceProvider]); }
        }

        public SecurityToken GetServiceToken(AppliesTo appliesTo)
        {
            if (appliesTo == null)
                return null;

            // Contains walks the collection through Item, and the next statement walks it again to
            // fetch the same entry.
            if (!((ServiceTokenCollection)base[this._serviceTokens]).Contains(appliesTo.EndpointReference))
                return null;

            ServiceTokenConfiguration configElement =
                ((ServiceTokenCollection)base[this._serviceTokens]).Item(appliesTo.EndpointReference);

            // Any storeLocation, storeName or findType the entry omits falls back to the defaults
            // declared on ServiceTokenConfiguration: LocalMachine, My and FindBySubjectName.
            X509TokenProvider provider = new X509TokenProvider(
                configElement.StoreLocation, configElement.StoreName,
                configElement.FindValue, configElement.FindType);

            return provider.GetToken();
        }

        public string PolicyName
        {
            // The result is null when the policy element carries no name attribute.
            get { return ((PolicyElement)base[this._policy]).Name; }
        }

        public bool AllowCachingToken
        {
            // Defaults to true when the attribute is omitted.
            get { return ((bool)base[this._allowCachingToken]); }
        }

        public int TtlInSeconds
        {
            // The value is in seconds and defaults to 300, which is five minutes.
            get { return (int)base[this._ttlInSeconds]; }
        }

        public bool IdentityInAttributes
        {
            // Declared without an options argument, it behaves like the other optional properties
            // and defaults to true.
            get { return ((bool)base[this._identityInAttributes]); }
        }

        //thread safety lock object
        static Object _lock = new Object();
    }

    ////###############################################################################
    ////###############################################################################
    ////###############################################################################
    public class ServiceTokenCollection : ConfigurationElementCollection
    {

        public ServiceTokenCollection()
        {
        }

        /// <summary>
        /// Null is rejected before BaseAdd, so the collection never holds a null entry.
        /// </summary>
        public void Add(ConfigurationElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            BaseAdd(element);
        }

        //OVERRIDE: ConfigurationElementCollection.CreateNewElement
        //-------------------------------------------------------
        protected override ConfigurationElement CreateNewElement()
        {
            // Called by the configuration system for each child element it reads into this
            // collection.
            return new ServiceTokenConfiguration();
        }

        //OVERRIDE: ConfigurationElementCollection.GetElementKey
        //-------------------------------------------------------
        protected override object GetElementKey(ConfigurationElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            ServiceTokenConfiguration tokenConfig = (ServiceTokenConfiguration)element;

            // The key is an EndpointReference wrapping the uri. Item does not look entries up by
            // this key; it compares each entry's Uri directly.
            return new EndpointReference(tokenConfig.Uri);
        }

        //return true if the element is present
        //-------------------------------------------------------
        internal Boolean Contains(EndpointReference endpoint)
        {
            return Item(endpoint) != null;
        }

        //retrieve object by endpoint address
        //-------------------------------------------------------
        internal ServiceTokenConfiguration Item(EndpointReference endpoint)
        {
            foreach (ServiceTokenConfiguration tokenConfig in this)
            {
                // System.Uri overloads ==, so this compares URI values rather than object
                // references.
                if (tokenConfig.Uri == endpoint.Address.Value)
                {
                    return tokenConfig;
                }
            }

            // A null result here is what makes Contains return false.
            return null;
        }
    }

    ////###############################################################################
    ////###############################################################################
    ////###############################################################################
    public class ServiceTokenConfiguration : ConfigurationElement
    {

        //member reference uri
        ConfigurationProperty _uri = new ConfigurationProperty(
            "uri", typeof(System.Uri), null,
            ConfigurationPropertyOptions.IsRequired |
            ConfigurationPropertyOptions.IsKey
        );

        //member reference storeLocation
        ConfigurationProperty _storeLocation = new ConfigurationProperty(
            "storeLocation", typeof(System.Security.Cryptography.X509Certificates.StoreLocation),
             System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine,
            ConfigurationPropertyOptions.None
        );

        //member reference storeName
        ConfigurationProperty _storeName = new ConfigurationProperty(
            "storeName", typeof(System.Security.Cryptography.X509Certificates.StoreName),
            System.Security.Cryptography.X509Certificates.StoreName.My,
            ConfigurationPropertyOptions.None
        );

        //member reference findValue
        ConfigurationProperty _findValue = new ConfigurationProperty(
            "findValue", typeof(string), null,
            ConfigurationPropertyOptions.None
        );

        //member reference findType
        ConfigurationProperty _findType = new ConfigurationProperty(
            "findType", typeof(System.Security.Cryptography.X509Certificates.X509FindType),
            System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName,
            ConfigurationPropertyOptions.None
        );


        //member reference properties
        ConfigurationPropertyCollection _properties = new ConfigurationPropertyCollection();

        /// <summary>
        /// uri is required and marks the element's key, so an entry without one fails to load. The
        /// other four properties are optional and fall back to their declared defaults.
        /// </summary>
        public ServiceTokenConfiguration()
        {
            //add all property references to collection
            this._properties.Add(this._uri);
            this._properties.Add(this._storeLocation);
            this._properties.Add(this._storeName);
            this._properties.Add(this._findValue);
            this._properties.Add(this._findType);
        }

        //OVERRIDE: ConfigurationElement.Properties
        //-------------------------------------------------------
        protected override ConfigurationPropertyCollection Properties
        {
            get { return this._properties; }
        }


        internal System.Security.Cryptography.X509Certificates.StoreLocation StoreLocation
        {
            get
            {
                // The unboxed enum comes from the attribute or from the LocalMachine default.
                return (System.Security.Cryptography.X509Certificates.StoreLocation)
                    base[this._storeLocation];
            }
        }

        internal System.Security.Cryptography.X509Certificates.StoreName StoreName
        {
            get
            {
                // Defaults to StoreName.My when the attribute is omitted.
                return (System.Security.Cryptography.X509Certificates.StoreName)
                    base[this._storeName];
            }
        }

        internal String FindValue
        {
            // This has no default, so it is null when findValue is absent. It is passed unchanged
            // to X509TokenProvider as the search value.
            get { return (string)base[this._findValue]; }
        }

        internal System.Security.Cryptography.X509Certificates.X509FindType FindType
        {
            get
            {
                // Defaults to searching by subject name, so findValue is matched against
                // certificate subject names unless another find type is configured.
                return (System.Security.Cryptography.X509Certificates.X509FindType)
                    base[this._findType];
            }
        }

        internal Uri Uri
        {
            // The "as" cast yields null instead of throwing if the stored value is not a Uri.
            get { return base[this._uri] as System.Uri; }
        }
    }


    ////###############################################################################
    ////###############################################################################
    ////###############################################################################
    public class PolicyElement : ConfigurationElement
    {
        //member reference properties
        ConfigurationPropertyCollection _properties = new ConfigurationPropertyCollection();

        //member reference name
        ConfigurationProperty _name = new ConfigurationProperty(
            "name", typeof(String), null,
            ConfigurationPropertyOptions.None
        );

        public PolicyElement()
        {
            // name is the only property this element recognizes.
            this._properties.Add(this._name);
        }

        //OVERRIDE: ConfigurationElement.Properties
        //-------------------------------------------------------
        protected override ConfigurationPropertyCollection Properties
        {
            get { return this._properties; }
        }

        internal string Name
        {
            // This returns null when the name attribute is absent, since its declared default is
            // null.
            get { return base[this._name] as System.String; }
        }
    }

    #endregion
}
