/*
 * Base for application key providers that wrap another provider: Get forwards to the wrapped one
 * unless a subclass overrides it, and the protected constructor rejects a null inner provider.
 */
using System;

namespace Velletec.MetaService.Client.Providers;

internal class ApplicationKeyProviderDecorator : IApplicationKeyProvider
{
    private readonly IApplicationKeyProvider _applicationKeyProvider;

    protected ApplicationKeyProviderDecorator(IApplicationKeyProvider applicationKeyProvider)
    {
        _applicationKeyProvider = applicationKeyProvider
            ?? throw new ArgumentNullException(nameof(applicationKeyProvider));
    }

    public virtual string Get() => _applicationKeyProvider.Get();
}
