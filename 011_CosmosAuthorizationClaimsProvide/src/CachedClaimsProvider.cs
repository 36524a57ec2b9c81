/*
 * Wraps another claims provider with an in-memory cache. GetAsync builds a key with the options'
 * CacheKeyFactory and returns the stored list on a hit. On a miss it calls the wrapped provider,
 * stores the result with the configured expirations and returns it. The IMemoryCache is injected,
 * so entries are shared by every provider instance that uses the same cache.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Velletec.MetaService.Client.Abstractions;
using Velletec.Security.Authentication.Claims;
using Velletec.Security.Claims;
using System.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    public class CachedClaimsProvider : AuthorizationClaimsProviderDecorator
    {
        private readonly IConfigurationManager _configurationManager;
        private readonly IMemoryCache _memoryCache;
        private readonly CachedClaimsProviderOptions _options;

        public CachedClaimsProvider(
            IAuthorizationClaimsProvider claimsProvider,
            IConfigurationManager configurationManager, 
            IMemoryCache memoryCache, 
            IOptions<CachedClaimsProviderOptions> options = null)
            : base(claimsProvider)
        {
            _configurationManager = configurationManager ?? 
                                    throw new ArgumentNullException(nameof(configurationManager));
            _memoryCache = memoryCache ?? 
                           throw new ArgumentNullException(nameof(memoryCache));
            // Without registered options the defaults apply: two-hour absolute and twenty-minute
            // sliding expiry.
            _options = options?.Value ?? new CachedClaimsProviderOptions();
        }

        public override async Task<IEnumerable<Claim>> GetAsync(ClaimsIdentity identity, AuthorizationContext context)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }
            // Replaced before the key is built, so the key factory never sees a null context.
            if (context == null)
            {
                context = new AuthorizationContext();
            }

            string cacheKey = CreateCacheKey(identity, context);

            if (_memoryCache.TryGetValue(cacheKey, out IEnumerable<Claim> result))
            {
                WriteTrace($"{nameof(CachedClaimsProvider)} - Cache hit for key: {cacheKey}");
                return result;
            }

            WriteTrace($"{nameof(CachedClaimsProvider)} - Cache miss for key: {cacheKey}");
            
            // ToList runs the wrapped provider's sequence once, so the cache holds a fixed list
            // rather than a deferred query that would redo its work on every read. If the wrapped
            // call throws, nothing is cached.
            List<Claim> claims = (await base.GetAsync(identity, context)).ToList();

            // With both limits set, an entry expires after 20 minutes unused or 2 hours in total,
            // whichever comes first.
            var cacheEntryOptions = new MemoryCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = _options.AbsoluteExpirationRelativeToNow,
                SlidingExpiration = _options.SlidingExpiration
            };

            _memoryCache.Set(cacheKey, claims, cacheEntryOptions);

            return claims;
        }

        /// <summary>
        /// Tracing failures are swallowed so that diagnostics can never break a claims lookup.
        /// </summary>
        private static void WriteTrace(string message)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine(message);
            }
            catch (Exception)
            {
                // Ignore if Trace is unavailable.
            }
        }

        private string CreateCacheKey(ClaimsIdentity identity, AuthorizationContext context)
        {
            return _options.CacheKeyFactory(_configurationManager, identity, context);
        }
    }
}
