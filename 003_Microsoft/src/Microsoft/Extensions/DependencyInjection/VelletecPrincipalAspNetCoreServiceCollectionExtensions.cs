/*
 * Registers a singleton principal provider that combines an accessor-based provider and an
 * HTTP-context provider. It also adds the base principal services and the HTTP context accessor.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Velletec.Security.Principal;
using Velletec.Security.Principal.Abstractions;
using Velletec.Security.Principal.AspNetCore;
using System;

namespace Microsoft.Extensions.DependencyInjection;

public static class VelletecPrincipalAspNetCoreServiceCollectionExtensions
{
  public static IServiceCollection AddPrincipalProviderInAspNetCore(this IServiceCollection services)
  {
    if (services == null) throw new ArgumentNullException(nameof(services));

    // TryAddSingleton leaves any IPrincipalProvider that is already registered in place.
    // GetService returns null for an accessor that was never registered.
    services.TryAddSingleton<IPrincipalProvider>(x => new MultiplePrincipalProvider(new IPrincipalProvider[] {
      new AccessorPrincipalProvider(x.GetService<IPrincipalAccessor>()),
      new HttpContextPrincipalProvider(x.GetService<IHttpContextAccessor>()) }));

    services.AddPrincipalProvider();
    services.AddHttpContextAccessor();

    return services;
  }
}
