namespace Minerex.Financial.Security.WebServices.Security.Token.TFSaml
{
    /// <summary>
    /// Supports the WS-Trust Security Token model.
    /// </summary>
    public sealed class WSTrustSaml
    {

        /// <summary>
        /// Only constants are exposed, so the private constructor prevents instances.
        /// </summary>
        private WSTrustSaml()
        {
        }

        //###############################################################################
        //###############################################################################
        //###############################################################################

        #region Namespaces and Identifiers

        /// <summary>
        /// The WS-Trust namespace URI in which all XML elements and attributes are defined.
        /// </summary>
        public const string NamespaceURI =
            "http://schemas.xmlsoap.org/ws/2005/02/trust";

        /// <summary>
        /// The preferred namespace prefix for elements and attibutes in the WS-Trust namespace.
        /// </summary>
        public const string Prefix = "wst";

        /// <summary>
        /// Status URI stating that a validated token is valid.
        /// </summary>
        public const string Valid = "http://schemas.xmlsoap.org/ws/2005/02/trust/status/valid";

        /// <summary>
        /// Status URI stating that a validated token is invalid.
        /// </summary>
        public const string Invalid = "http://schemas.xmlsoap.org/ws/2005/02/trust/status/invalid";

        #endregion

        //###############################################################################
        //###############################################################################

        /// <summary>
        /// Defines the SAML 1.1 Actions that are part of the WS-Trust Profile
        /// </summary>
        public sealed class Actions
        {
            /// <summary>
            /// Each action URI is the RST or RSTR base followed by the operation and /SAML;
            /// requests and responses differ only in RST versus RSTR.
            /// </summary>
            private Actions()
            {
                // This class only contains constants, and therefore
                // can not be publically constructed.
            }

            /// <summary>
            /// The WS-Trust profile SAML 1.1 Action used to request the issue of a Secure Token.
            /// </summary>
            public const string RequestSamlToken =
                "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue/SAML";

            /// <summary>
            /// The WS-Trust profile SAML 1.1 Action used in response to request the issue of a Secure Token.
            /// </summary>
            public const string RequestSamlTokenResponse =
                "http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Issue/SAML";

            /// <summary>
            /// The WS-Trust profile SAML 1.1 Action used to request the renewal of a Secure Token.
            /// </summary>
            public const string RenewSamlToken =
                "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Renew/SAML";

            /// <summary>
            /// The WS-Trust profile SAML 1.1 Action used in response to request the renewal of a Secure Token.
            /// </summary>
            public const string RenewSamlTokenResponse =
                "http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Renew/SAML";

            /// <summary>
            /// The WS-Trust profile SAML 1.1 Action used to request the validation of a Secure Token.
            /// </summary>
            public const string ValidateSamlToken =
                "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Validate/SAML";

            /// <summary>
            /// The WS-Trust profile SAML 1.1 Action used in response to request the validation of a Secure Token.
            /// </summary>
            public const string ValidateSamlTokenResponse =
                "http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Validate/SAML";

            /// <summary>
            /// The WS-Trust profile SAML 1.1 Action used to request the cancellation of a Secure Token.
            /// </summary>
            public const string CancelSamlToken =
                "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Cancel/SAML";

            /// <summary>
            /// The WS-Trust profile SAML 1.1 Action used in response to request the cancellation of a Secure Token.
            /// </summary>
            public const string CancelSamlTokenResponse =
                "http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Cancel/SAML";
        }

        //###############################################################################
        //###############################################################################
        //###############################################################################

        /// <summary>
        /// Defines the token types that are part of the WS-Trust Profile
        /// </summary>
        public sealed class TokenTypes
        {
            /// <summary>
            /// SAMLAssertion equals the token type string returned by SamlTokenManager.TokenType
            /// and checked in key identifier lookups; all three must stay identical.
            /// </summary>
            private TokenTypes()
            {
                // This class only contains constants, and therefore
                // can not be publically constructed.
            }

            /// <summary>
            /// URI used for the TokenType description of a SAML Assertion.
            /// </summary>
            public const string SAMLAssertion = "http://docs.oasis-open.org/wss/oasis-wss-saml-token-profile-1.1#SAMLV1.1";

            /// <summary>
            /// URI used for the TokenType of a status response.
            /// </summary>
            public const string Status = "http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Status";
        }

        //###############################################################################
        //###############################################################################
        //###############################################################################

        /// <summary>
        /// The extra XML elements found in WS-Trust RST and RSTR messages.
        /// </summary>
        /// <remarks>These elements are children of the RequestSecurityToken element.</remarks>
        public sealed class ExtraElements
        {
            /// <summary>
            /// /RequestSecurityTokenResponse Element - "RSTR"
            /// </summary>
            public const string Status = "Status";

            /// <summary>
            /// /Status Element - "Code"
            /// </summary>
            public const string Code = "Code";

            /// <summary>
            /// /Status Element - "Reason"
            /// </summary>
            public const string Reason = "Reason";

            /// <summary>
            /// /RequestSecurityToken Element - "RenewTarget"
            /// </summary>
            public const string RenewTarget = "RenewTarget";

            /// <summary>
            /// Unlike the sibling classes, this one has a public constructor, so instances can be
            /// created even though it only holds constants.
            /// </summary>
            public ExtraElements()
            {
            }
        }
    }
}
