/*
 * Post-configures every named ResourceAgentClaimsProviderOptions instance and copies Realm from
 * ClaimsProviderOptions when none was set.
 */
using Microsoft.Extensions.Options;

namespace Cosmos.Authorization.ClaimsProvider
{
    internal class PostConfigureResourceAgentClaimsProviderOptions
        : IPostConfigureOptions<ResourceAgentClaimsProviderOptions>
    {
        private readonly ClaimsProviderOptions? _claimsProviderOptions;

        public PostConfigureResourceAgentClaimsProviderOptions(
            IOptions<ClaimsProviderOptions>? claimsProviderOptions = null)
        {
            _claimsProviderOptions = claimsProviderOptions?.Value;
        }

        public void PostConfigure(string name, ResourceAgentClaimsProviderOptions options)
        {
            // A realm set explicitly on these options wins. If no ClaimsProviderOptions were
            // injected, the realm stays null.
            options.Realm ??= _claimsProviderOptions?.Realm;
        }
    }
}
