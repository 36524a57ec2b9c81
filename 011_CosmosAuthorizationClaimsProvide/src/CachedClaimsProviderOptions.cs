/*
 * Configures the claims cache: absolute and sliding expirations, plus the function that turns the
 * configuration manager, identity and context into a cache key. The default key joins the
 * application key, a session part and, for a non-empty context, the Base64 of the context JSON
 * with '|', and ends in 'Claims'.
 */
using Velletec.MetaService.Client.Abstractions;
using Velletec.Security.Claims;
using System.Security.Claims;
using System.Text;

namespace Cosmos.Authorization.ClaimsProvider
{
    public class CachedClaimsProviderOptions
    {
        private Func<IConfigurationManager, ClaimsIdentity, AuthorizationContext, string> _cacheKeyFactory;

        public CachedClaimsProviderOptions()
        {
            _cacheKeyFactory = CreateDefaultCacheKey;
        }

        public TimeSpan? AbsoluteExpirationRelativeToNow { get; set; } = TimeSpan.FromHours(2);

        public Func<IConfigurationManager, ClaimsIdentity, AuthorizationContext, string> CacheKeyFactory
        {
            get => _cacheKeyFactory;
            set => _cacheKeyFactory = value ?? throw new ArgumentNullException(nameof(CacheKeyFactory));
        }

        public TimeSpan? SlidingExpiration { get; set; } = TimeSpan.FromMinutes(20);

        /// <summary>
        /// If the identity has a session-id claim, that value is used directly. Otherwise the
        /// domain, actor, level-of-assurance, person and user id claims are joined with '|' and
        /// Base64-encoded, with missing ones as empty text. For application key 'app', session 's1'
        /// and an empty context, the key is 'app|s1|Claims'.
        /// </summary>
        private static string CreateDefaultCacheKey(IConfigurationManager configurationManager, ClaimsIdentity identity, AuthorizationContext context)
        {
            string applicationKey = configurationManager.ApplicationKey;
            string? ipSessionId = identity.FindFirstValue("http://schemas.zaltaria.net/2013/03/identity/claims/ipsessionid");
            string identityComponent;

            if (string.IsNullOrEmpty(ipSessionId))
            {
                string? domainId = identity.FindFirstValue("http://schemas.zaltaria.net/2013/03/identity/claims/domainid");
                string? actor = identity.FindFirstValue("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/actor");
                string? levelOfAssurance = identity.FindFirstValue("http://schemas.zaltaria.net/2013/03/identity/claims/levelofassurance");
                string? personId = identity.FindFirstValue("http://schemas.zaltaria.net/2013/03/identity/claims/personid");
                string? userId = identity.FindFirstValue("http://schemas.zaltaria.net/2013/03/identity/claims/tssuserid");

                // Base64 keeps the inner '|' separators from mixing with the outer ones in the
                // key.
                ipSessionId = ToBase64String(
                    $"{domainId}|{actor}|{levelOfAssurance}|{personId}|{userId}");
            }

            if (context.Count == 0)
            {
                return applicationKey + "|" + ipSessionId + "|Claims";
            }

            // Including the context means the same identity gets a separate cache entry per
            // distinct context.
            string authorizationContextComponent = ToBase64String(context.ToJson());

            return $"{applicationKey}|{ipSessionId}|{authorizationContextComponent}|Claims";
        }

        private static string ToBase64String(string s)
        {
            // A null input encodes as an empty string.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? string.Empty));
        }
    }
}
