/*
 * Forwards DomainId, CloudDomainId and DefaultCulture to a wrapped domain, so a subclass overrides
 * only the virtual properties it wants to change; the protected constructor rejects null.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client;

internal class ConfigurationDomainDecorator : IConfigurationDomain
{
    private readonly IConfigurationDomain _domain;

    protected ConfigurationDomainDecorator(IConfigurationDomain domain)
    {
        _domain = domain ?? throw new ArgumentNullException(nameof(domain));
    }

    public virtual string DomainId => _domain.DomainId;
    public virtual string? CloudDomainId => _domain.CloudDomainId;
    public virtual global::System.Globalization.CultureInfo DefaultCulture => _domain.DefaultCulture;
}
