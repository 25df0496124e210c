using System;
using System.Security.Principal;

namespace Minerex.Financial.Security.Principal
{
    /// <summary>
    /// The identity that the security token service vouches for.
    /// </summary>
    public interface IStsIdentity
    {
        bool SubIdSpecified { get; }

        string SubId { get; }
    }

    public class StsIdentity : IStsIdentity, IIdentity
    {
        public string Name { get; set; }

        public string AuthenticationType { get; set; }

        public bool IsAuthenticated
        {
            get { return !string.IsNullOrEmpty(Name); }
        }

        public string SubId { get; set; }

        public bool SubIdSpecified { get; set; }

        /// <summary>
        /// The security token that the identity was issued with.
        /// </summary>
        public string Token { get; set; }

        public DateTime ExpiryDateTime { get; set; }
    }

    public class StsPrincipal : IPrincipal
    {
        private readonly StsIdentity _identity;

        public StsPrincipal(StsIdentity identity)
        {
            _identity = identity;
        }

        public StsIdentity Identity
        {
            get { return _identity; }
        }

        IIdentity IPrincipal.Identity
        {
            get { return _identity; }
        }

        /// <summary>
        /// The principal carries no roles.
        /// </summary>
        public bool IsInRole(string role)
        {
            return false;
        }
    }
}
