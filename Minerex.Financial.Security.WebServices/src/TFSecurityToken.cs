using Microsoft.Web.Services3.Security.Tokens;
using Minerex.Financial.Security.WebServices.Security.Token.TFSaml;

namespace Minerex.Financial.Security.WebServices.Security.Token.TF
{
    /// <summary>
    /// A T.F. security token: valid for its lifetime, which a SAML token issued for it keeps.
    /// </summary>
    public class TFSecurityToken : SecurityToken
    {
        private readonly LifeTime _lifeTime;

        public TFSecurityToken(LifeTime lifeTime)
            : base(SAMLConstants.SamlAttributeUris.TFtoken)
        {
            _lifeTime = lifeTime;
        }

        public LifeTime LifeTime
        {
            get { return _lifeTime; }
        }
    }
}
