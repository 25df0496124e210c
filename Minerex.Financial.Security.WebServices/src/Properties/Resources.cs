/*
 * Exposes the plug-in's localized messages. Every property looks up its own key in one shared
 * ResourceManager for the current UI culture, at each read, so a thread that changes
 * CurrentUICulture gets the new language on its next access.
 */
using System.Globalization;
using System.Resources;

namespace Minerex.Financial.Security.WebServices.Security.Token.TFSaml.Properties
{
    /// <summary>
    /// The plug-in's messages, from Resources.resx.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The base name is this class's full name, so the manager looks for an embedded resource
        /// of that name in this assembly; the manager is created once for the type and reused by
        /// every property.
        /// </summary>
        private static readonly ResourceManager _manager = new ResourceManager(typeof(Resources).FullName, typeof(Resources).Assembly);

        /// <summary>
        /// GetString returns null for an unknown key, so each key string must match its entry in
        /// the resource file exactly; a mistyped key yields a null message, not an exception.
        /// </summary>
        internal static string ReadOnlyProperty { get { return _manager.GetString("ReadOnlyProperty", CultureInfo.CurrentUICulture); } }

        /// <summary>
        /// Each key is the same as its property name; keeping both in step with the resource file
        /// keeps lookups working after a rename.
        /// </summary>
        internal static string AssertionIDAttributeMissing { get { return _manager.GetString("AssertionIDAttributeMissing", CultureInfo.CurrentUICulture); } }

        internal static string AuthenticationInstantMissing { get { return _manager.GetString("AuthenticationInstantMissing", CultureInfo.CurrentUICulture); } }

        internal static string InvalidAuthenticationInstant { get { return _manager.GetString("InvalidAuthenticationInstant", CultureInfo.CurrentUICulture); } }

        internal static string ConditionsMissing { get { return _manager.GetString("ConditionsMissing", CultureInfo.CurrentUICulture); } }

        internal static string SubjectMissing { get { return _manager.GetString("SubjectMissing", CultureInfo.CurrentUICulture); } }

        internal static string SubjectXmlError { get { return _manager.GetString("SubjectXmlError", CultureInfo.CurrentUICulture); } }

        internal static string IssuerMissing { get { return _manager.GetString("IssuerMissing", CultureInfo.CurrentUICulture); } }

        /// <summary>
        /// Used by SamlSubject.CheckValid when a subject has no name identifier.
        /// </summary>
        internal static string SamlSubjectNameMissing { get { return _manager.GetString("SamlSubjectNameMissing", CultureInfo.CurrentUICulture); } }

        internal static string TokenPrincipalMissing { get { return _manager.GetString("TokenPrincipalMissing", CultureInfo.CurrentUICulture); } }

        internal static string TokenIdentityMissing { get { return _manager.GetString("TokenIdentityMissing", CultureInfo.CurrentUICulture); } }

        internal static string SamlNameIdentifierInvalidValue { get { return _manager.GetString("SamlNameIdentifierInvalidValue", CultureInfo.CurrentUICulture); } }

        internal static string SamlNameIdentifierInvalidFormat { get { return _manager.GetString("SamlNameIdentifierInvalidFormat", CultureInfo.CurrentUICulture); } }

        internal static string InvalidAttributeParent { get { return _manager.GetString("InvalidAttributeParent", CultureInfo.CurrentUICulture); } }

        internal static string InvalidElementChildsQuantity { get { return _manager.GetString("InvalidElementChildsQuantity", CultureInfo.CurrentUICulture); } }

        internal static string PositiveValue { get { return _manager.GetString("PositiveValue", CultureInfo.CurrentUICulture); } }

        internal static string AttributeXmlError { get { return _manager.GetString("AttributeXmlError", CultureInfo.CurrentUICulture); } }

        internal static string InvalidTokenCacheProperty { get { return _manager.GetString("InvalidTokenCacheProperty", CultureInfo.CurrentUICulture); } }

        internal static string InvalidSubIdSamlSignature { get { return _manager.GetString("InvalidSubIdSamlSignature", CultureInfo.CurrentUICulture); } }

        /// <summary>
        /// Used by SamlSubject.CheckValid when the confirmation method is null or empty.
        /// </summary>
        internal static string SamlSubjectMissingConfirmationMethod { get { return _manager.GetString("SamlSubjectMissingConfirmationMethod", CultureInfo.CurrentUICulture); } }

        /// <summary>
        /// Like the rest, this is read afresh on each access; nothing is cached here beyond what
        /// ResourceManager keeps.
        /// </summary>
        internal static string SamlSubjectMissingConfirmationData { get { return _manager.GetString("SamlSubjectMissingConfirmationData", CultureInfo.CurrentUICulture); } }
    }
}
