/*
 * Registers the async-flow token accessor as a dependency-injection singleton.
 */
using Cosmos.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Cosmos.DependencyInjection;

public static class AuthorizationServiceCollectionExtensions
{
    public static IServiceCollection AddAccessTokenAccessor(this IServiceCollection services)
    {
        if (services == null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        // TryAdd keeps any earlier registration. One instance suffices since the token lives in
        // static AsyncLocal state.
        services.TryAddSingleton<IAccessTokenAccessor, AccessTokenAccessor>();
        return services;
    }
}
