/*
 * Carries a name and service collection for registering named JWT creator options.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Builder;

public interface IJwtCreatorBuilder
{
    /// <summary>
    /// Key under which the extension methods configure JwtCreatorOptions.
    /// </summary>
    string Name { get; }

    IServiceCollection Services { get; }
}
