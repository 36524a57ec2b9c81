using Velletec.Security.Claims;
using System.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// A filter that filters out malicious PersonID claims.
    /// </summary>
    public class TssPersonIdClaimsFilter : ClaimsFilter
    {
        /// <summary>
        /// Initializes a new instance of <see cref="TssPersonIdClaimsFilter"/>.
        /// </summary>
        public TssPersonIdClaimsFilter()
        : base(FilterPersonId)
        {
        }

        private static IEnumerable<Claim> FilterPersonId(IEnumerable<Claim> claims)
        {
            // A list is built so the input is enumerated once and can be changed in place.
            var claimsList = claims.ToList();

            // Person id claims from other issuers are removed only when a "ProcapitaTss" person id
            // is present. Without one, all person id claims are kept.
            if (claimsList.Exists(c => c.Type == "http://schemas.zaltaria.net/2013/03/identity/claims/personid" && c.Issuer == "ProcapitaTss"))
            {
                claimsList.RemoveAll(c => c.Type == "http://schemas.zaltaria.net/2013/03/identity/claims/personid" && c.Issuer != "ProcapitaTss");
            }

            return claimsList;
        }

        /// <summary>
        /// Gets the default <see cref="TssPersonIdClaimsFilter"/>.
        /// </summary>
        public static ClaimsFilter Instance { get; } = new TssPersonIdClaimsFilter();
    }
}
