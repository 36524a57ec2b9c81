using Cosmos.Api.Client.ResourceAgent;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// Contains configuration options for <see cref="ResourceAgentClaimsProvider"/>.
    /// </summary>
    public class ResourceAgentClaimsProviderOptions
    {
        /// <summary>
        /// Gets or sets the <see cref="Api.Client.ResourceAgent.Realm"/>.
        /// </summary>
        public Realm? Realm { get; set; }
    }
}
