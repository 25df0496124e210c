/*
 * Holds a SAML subject's name identifier and confirmation method, built from values with a proof
 * key when issuing, or parsed from a saml:Subject element, in which case Key stays null.
 * CheckValid requires both parts and GetXml runs it first, so an incomplete subject throws instead
 * of giving partial XML. Equality and the hash code look only at the identifier and the method;
 * the key takes no part.
 */
using System;
using System.Xml;

using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Cryptography;

namespace Minerex.Financial.Security.WebServices.Security.Token.TFSaml
{
    /// <summary>
    /// The saml:Subject of a token: who it is about and how that is confirmed. A subject built for
    /// issuing carries the requester's proof key; the key itself is not written to the XML.
    /// </summary>
    public class SamlSubject
    {
        private string _confirmationMethod;
        private SamlNameIdentifier _nameIdentifier;
        private readonly KeyAlgorithm _key;

        public SamlSubject(string confirmationMethod, SamlNameIdentifier nameIdentifier, KeyAlgorithm key)
        {
            _confirmationMethod = confirmationMethod;
            _nameIdentifier = nameIdentifier;
            _key = key;
        }

        public SamlSubject(XmlElement element)
        {
            SamlUtilities.VerifySamlXmlElement(element, "element", SAMLConstants.ElementNames.Subject);
            // Only direct children are examined, and other nodes are skipped; with repeated
            // NameIdentifier or SubjectConfirmation children the last one wins. Neither child is
            // required here; a subject lacking them is accepted and rejected later by CheckValid.
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node.NamespaceURI == SAMLConstants.NamespaceURI && node.LocalName == SAMLConstants.ElementNames.NameIdentifier)
                {
                    _nameIdentifier = new SamlNameIdentifier((XmlElement)node);
                }
                else if (node.NamespaceURI == SAMLConstants.NamespaceURI && node.LocalName == SAMLConstants.ElementNames.SubjectConfirmation)
                {
                    // The indexer returns the first child element with that local name and
                    // namespace, or null when there is none.
                    XmlElement method = ((XmlElement)node)[SAMLConstants.ElementNames.ConfirmationMethod, SAMLConstants.NamespaceURI];
                    if (method == null)
                    {
                        // A SubjectConfirmation without a ConfirmationMethod fails at once, unlike
                        // a subject with no SubjectConfirmation at all.
                        throw SamlUtilities.ElementMissing(SAMLConstants.ElementNames.ConfirmationMethod, (XmlElement)node);
                    }
                    // The method text is kept untrimmed, so white space around it takes part in
                    // Equals.
                    _confirmationMethod = method.InnerText;
                }
            }
        }

        public string ConfirmationMethod
        {
            get { return _confirmationMethod; }
        }

        public SamlNameIdentifier NameIdentifier
        {
            get { return _nameIdentifier; }
        }

        public KeyAlgorithm Key
        {
            get { return _key; }
        }

        public void CheckValid()
        {
            if (String.IsNullOrEmpty(_confirmationMethod))
            {
                throw new SecurityFormatException(Properties.Resources.SamlSubjectMissingConfirmationMethod);
            }
            if (_nameIdentifier == null)
            {
                throw new SecurityFormatException(Properties.Resources.SamlSubjectNameMissing);
            }
            // Checking is passed on to the identifier, so the subject is valid only when its
            // identifier is.
            _nameIdentifier.CheckValid();
        }

        public override bool Equals(object obj)
        {
            SamlSubject other = obj as SamlSubject;
            // The static object.Equals handles two null identifiers as equal and otherwise defers
            // to the identifier's own Equals.
            return other != null && other._confirmationMethod == _confirmationMethod && Equals(other._nameIdentifier, _nameIdentifier);
        }

        public override int GetHashCode()
        {
            // Subjects differing only in confirmation method share a hash; a null identifier
            // hashes to 0.
            return _nameIdentifier == null ? 0 : _nameIdentifier.GetHashCode();
        }

        public XmlElement GetXml(XmlDocument document)
        {
            CheckValid();
            XmlElement subject = SamlUtilities.CreateSamlElement(document, SAMLConstants.ElementNames.Subject);
            // The identifier is written before SubjectConfirmation; the XML constructor reads
            // either order.
            subject.AppendChild(_nameIdentifier.GetXml(document));
            XmlElement confirmation = SamlUtilities.CreateSamlElement(document, SAMLConstants.ElementNames.SubjectConfirmation);
            XmlElement method = SamlUtilities.CreateSamlElement(document, SAMLConstants.ElementNames.ConfirmationMethod);
            method.InnerText = _confirmationMethod;
            confirmation.AppendChild(method);
            subject.AppendChild(confirmation);
            return subject;
        }
    }
}
