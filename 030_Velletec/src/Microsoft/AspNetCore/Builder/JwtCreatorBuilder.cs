using System;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Builder;

/// <summary>
/// The <see cref="IJwtCreatorBuilder"/> that the JWT creator registrations return.
/// </summary>
internal sealed class JwtCreatorBuilder : IJwtCreatorBuilder
{
    public JwtCreatorBuilder(string name, IServiceCollection services)
    {
        Name = name ?? throw new ArgumentNullException(nameof(name));
        Services = services ?? throw new ArgumentNullException(nameof(services));
    }

    public string Name { get; }

    public IServiceCollection Services { get; }
}
