using System;
using System.Globalization;
using System.Xml;

using Microsoft.Web.Services3.Security.Tokens;
using Microsoft.Web.Services3.Security;

namespace Minerex.Financial.Security.WebServices.Security.Token.TFSaml
{
    /// <summary>
    /// A SAML subject with a confirmation method, name identifier and lifetime; in post mode the
    /// confirmation data, and so the lifetime, may be left out.
    /// </summary>
    public class SubIdSamlSubject
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SubIdSamlSubject class using the supplied parameters.
        /// </summary>
        /// <param name="confirmationMethod">The method with which this subject was confirmed to be who it is said to be.</param>
        /// <param name="nameIdentifier">The "name" or identifier of the subject.</param>
        /// <param name="lifeTime">The LifetimeInfo for the token (created, expires).</param>
        /// <param name="samlPost">Whether the subject confirmation data is left out.</param>
        public SubIdSamlSubject(string confirmationMethod, SamlNameIdentifier nameIdentifier, LifeTime lifeTime, bool samlPost)
        {
            if (confirmationMethod == null)
            {
                throw new ArgumentNullException("confirmationMethod");
            }

            if (nameIdentifier == null)
            {
                throw new ArgumentNullException("nameIdentifier");
            }

            if (lifeTime == null)
            {
                throw new ArgumentNullException("lifeTime");
            }

            // The constructor requires a lifetime even in post mode, while the XML path allows it
            // to be missing.
            this._samlPost = samlPost;

            this._confirmationMethod = confirmationMethod;

            this._nameIdentifier = nameIdentifier;

            this._lifeTime = lifeTime;
        }

        /// <summary>
        /// Initializes a new instance of the SubIdSamlSubject class using the supplied parameters.
        /// </summary>
        /// <param name="element">The XmlElement containing Saml subject information to load.</param>
        /// <param name="samlPost">Whether the subject confirmation data is optional.</param>
        public SubIdSamlSubject(XmlElement element, bool samlPost)
        {
            // Set before LoadXml because both the loading checks and CheckValid read it.
            this._samlPost = samlPost;

            LoadXml(element);

            this.CheckValid();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the subject confirmation URI.
        /// </summary>
        /// <value>The URI to the confirmation method.</value>
        public string ConfirmationMethod
        {
            get
            {
                return this._confirmationMethod;
            }
        }

        /// <summary>
        /// Gets the subject name.
        /// </summary>
        public SamlNameIdentifier NameIdentifier
        {
            get
            {
                return this._nameIdentifier;
            }
        }

        /// <summary>
        /// Gets the subject lifetime.
        /// </summary>
        public LifeTime LifeTime
        {
            get
            {
                return this._lifeTime;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///   Verify that the data in this object is complete and valid.
        ///   Thrown the exception if the object is not valid.
        /// </summary>
        public void CheckValid()
        {
            if (this._confirmationMethod == null || this._confirmationMethod.Length == 0)
            {
                throw new SecurityFormatException(Properties.Resources.SamlSubjectMissingConfirmationMethod);
            }

            if (this._nameIdentifier == null)
            {
                throw new SecurityFormatException(Properties.Resources.SamlSubjectNameMissing);
            }

            // A missing lifetime is allowed only in post mode.
            if (this._lifeTime == null && !this._samlPost)
            {
                throw new SecurityFormatException(Properties.Resources.SamlSubjectMissingConfirmationData);
            }

            this._nameIdentifier.CheckValid();
        }

        /// <summary>
        /// Returns the subject as a XmlElement.
        /// </summary>
        /// <param name="document">The XmlDocument.</param>
        /// <returns>The subject as a XmlElement.</returns>
        public XmlElement GetXml(XmlDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            XmlElement e = SamlUtilities.CreateSamlElement(document, SAMLConstants.ElementNames.Subject);

            e.AppendChild(this._nameIdentifier.GetXml(document));
            // Confirmation data is written only when not in post mode, matching the lifetime check
            // in CheckValid.
            e.AppendChild(this.GetSubjectConfirmationXml(document));

            // Before we return this token, verify that it is valid
            this.CheckValid();

            return e;
        }

        /// <summary>
        /// Loads the XmlElement into this subject.
        /// </summary>
        /// <param name="subjectElement">The XmlElement containing the subject.</param>
        public void LoadXml(XmlElement subjectElement)
        {
            if (subjectElement == null)
            {
                throw new ArgumentNullException("subjectElement");
            }

            SamlUtilities.VerifySamlXmlElement(subjectElement, "subjectElement", SAMLConstants.ElementNames.Subject);

            // Clear out anything that is in the local variables
            this.Clear();

            bool confirmed = false;

            foreach (XmlNode node in subjectElement.ChildNodes)
            {
                if (node is XmlElement)
                {
                    if ((node.LocalName == SAMLConstants.ElementNames.NameIdentifier) &&
                        (node.NamespaceURI == SAMLConstants.NamespaceURI))
                    {
                        // If there are several NameIdentifier elements the last one wins.
                        this._nameIdentifier = new SamlNameIdentifier(node as XmlElement);
                    }
                    else if ((node.LocalName == SAMLConstants.ElementNames.SubjectConfirmation) &&
                                (node.NamespaceURI == SAMLConstants.NamespaceURI))
                    {
                        confirmed = true;
                        this.LoadSubjectConfirmationXml(node as XmlElement);
                    }
                }
            }

            if (this._nameIdentifier == null)
            {
                throw SamlUtilities.ElementMissing(SAMLConstants.ElementNames.NameIdentifier, subjectElement);
            }

            if (!confirmed)
            {
                throw SamlUtilities.ElementMissing(SAMLConstants.ElementNames.SubjectConfirmation, subjectElement);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Receives the subject confirmation as a XmlElement.
        /// </summary>
        /// <param name="document">The XmlDocument.</param>
        /// <returns>The subject confirmation as a XmlElement.</returns>
        protected XmlElement GetSubjectConfirmationXml(XmlDocument document)
        {
            XmlElement e = SamlUtilities.CreateSamlElement(document, SAMLConstants.ElementNames.SubjectConfirmation);

            XmlElement con = SamlUtilities.CreateSamlElement(document, SAMLConstants.ElementNames.ConfirmationMethod);

            con.InnerText = this._confirmationMethod;

            e.AppendChild(con);

            if (this._samlPost == false)
            {
                e.AppendChild(this.GetSubjectConfirmationDataXml(document));
            }

            return e;
        }

        /// <summary>
        /// Receives the subject confirmation data as a XmlElement.
        /// </summary>
        /// <param name="document">The XmlDocument.</param>
        /// <returns>The subject confirmation data as a XmlElement.</returns>
        protected XmlNode GetSubjectConfirmationDataXml(XmlDocument document)
        {
            XmlElement e = SamlUtilities.CreateSamlElement(document, SAMLConstants.ElementNames.SubjectConfirmationData);
            // Times are written in UTC with second precision and invariant culture, e.g. 2:30:05
            // PM local at UTC+1 is written 13:30:05Z.
            e.SetAttribute("NotBefore", this._lifeTime.Created.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
            e.SetAttribute("NotOnOrAfter", this._lifeTime.Expires.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
            return e;
        }

        /// <summary>
        /// Loads the subject confirmation from a XmlElement.
        /// </summary>
        /// <param name="element">The subject confirmation.</param>
        protected void LoadSubjectConfirmationXml(XmlElement element)
        {
            // Loop through the child elements
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement)
                {
                    if ((node.LocalName == SAMLConstants.ElementNames.ConfirmationMethod) &&
                        (node.NamespaceURI == SAMLConstants.NamespaceURI))
                    {
                        this._confirmationMethod = node.InnerText;
                    }
                    else if ((node.LocalName == SAMLConstants.ElementNames.SubjectConfirmationData) &&
                        (node.NamespaceURI == SAMLConstants.NamespaceURI))
                    {
                        this.LoadLifetimeInfoXml(node as XmlElement);
                    }
                }
            }

            if (this._confirmationMethod == null || this._confirmationMethod.Length == 0)
            {
                throw SamlUtilities.ElementMissing(SAMLConstants.ElementNames.ConfirmationMethod, element);
            }

            if (this._lifeTime == null && !this._samlPost)
            {
                throw new SecurityFormatException("Could not parse <SubjectConfirmationData> element in SamlToken.");
            }
        }

        /// <summary>
        /// Loads the lifetime from the subject confirmation data XmlElement.
        /// </summary>
        /// <param name="subjectConfirmationDataElement">The subject confirmation data element.</param>
        protected void LoadLifetimeInfoXml(XmlElement subjectConfirmationDataElement)
        {
            // A missing NotBefore becomes DateTime.MinValue and a missing NotOnOrAfter becomes
            // MaxValue, giving an open-ended lifetime.
            DateTime notBefore = SamlUtilities.GetUTCDateTimeAttributeAsLocalTime(SAMLConstants.AttributeNames.NotBefore, subjectConfirmationDataElement, DateTime.MinValue);
            DateTime notOnOrAfter = SamlUtilities.GetUTCDateTimeAttributeAsLocalTime(SAMLConstants.AttributeNames.NotOnOrAfter, subjectConfirmationDataElement, DateTime.MaxValue);
            this._lifeTime = new LifeTime(notBefore, notOnOrAfter);
        }

        private void Clear()
        {
            this._confirmationMethod = null;
            this._nameIdentifier = null;
            this._lifeTime = null;
        }

        #endregion

        #region Fields

        LifeTime _lifeTime;
        string _confirmationMethod;
        SamlNameIdentifier _nameIdentifier;
        bool _samlPost;
        #endregion
    }
}
