using Microsoft.AspNetCore.Authentication;

namespace Velletec.Security.Authentication.IdpWeb
{
    /// <summary>
    /// Captures challenge properties that are serialized into the login URI.
    /// </summary>
    public class IdpWebChallengeProperties : AuthenticationProperties
    {
        /// <summary>
        /// Meta domain model (Meta_Domain.Id) of the target domain.
        /// </summary>
        public const string MetaDomainKey = "domain";

        /// <summary>
        /// The actor (format "{domainId} {userOrGroupId}") used to authenticate to the target domain.
        /// </summary>
        public const string ActorKey = "actor";

        /// <summary>
        /// Meta domain model (Meta_Domain.Id) of the target domain.
        /// </summary>
        public string? MetaDomain
        {
            // Stored in the Parameters bag, not in Items, so the value is not part of the
            // protected state that round-trips.
            get => GetParameter<string>(MetaDomainKey);
            set => SetParameter(MetaDomainKey, value);
        }

        /// <summary>
        /// The actor (format "{domainId} {userOrGroupId}") used to authenticate to the target domain.
        /// </summary>
        public string? Actor
        {
            get => GetParameter<string>(ActorKey);
            set => SetParameter(ActorKey, value);
        }
    }
}
