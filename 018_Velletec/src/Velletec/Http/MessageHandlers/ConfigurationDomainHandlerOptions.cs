using Velletec.MetaService.Client.Abstractions;

namespace Velletec.Http.MessageHandlers;

/// <summary>
/// Options for the <see cref="ConfigurationDomainHandler"/> class.
/// </summary>
public class ConfigurationDomainHandlerOptions
{
    /// <summary>
    /// Both names default in the constructor and their setters reject null or empty, so the handler
    /// can always use them as keys.
    /// </summary>
    private string _domainIdHeaderName;
    private string _domainIdQueryStringName;
    /// <summary>
    /// This stays null until Domain, DomainId or DomainIdProvider is set; whichever setter runs
    /// last wins.
    /// </summary>
    private IConfigurationDomainIdProvider _domainIdProvider;

    /// <summary>
    /// Gets or sets a value indicating whether to add the domain ID to the header.
    /// </summary>
    public bool AddToHeader { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether to add the domain ID to the query string.
    /// </summary>
    public bool AddToQueryString { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether to override the current domain ID.
    /// </summary>
    public bool OverrideCurrent { get; set; } = true;

    /// <summary>
    /// Constructor.
    /// </summary>
    public ConfigurationDomainHandlerOptions()
    {
        // Setup defaults

        _domainIdHeaderName = "X-API-Domain";
        _domainIdQueryStringName = "domain";
    }

    /// <summary>
    /// The name of the header that will contain the domain ID.
    /// Default value is <c>X-API-Domain</c>.
    /// </summary>
    public string DomainIdHeaderName
    {
        get => _domainIdHeaderName;
        // Empty names are rejected at assignment time, so a bad name fails during configuration
        // rather than on the first request.
        set => _domainIdHeaderName = string.IsNullOrEmpty(value) ?
            throw new ArgumentException("The domain ID header name cannot be null or empty.", nameof(value)) :
            value;
    }

    /// <summary>
    /// The name of the query string parameter that will contain the domain ID.
    /// Default value is <c>domain</c>.
    /// </summary>
    public string DomainIdQueryStringName
    {
        get => _domainIdQueryStringName;
        set => _domainIdQueryStringName = string.IsNullOrEmpty(value) ?
            throw new ArgumentException("The domain ID query string name cannot be null or empty.", nameof(value)) :
            value;
    }

    /// <summary>
    /// Sets the configuration domain to include in the request.
    /// </summary>
    public IConfigurationDomain? Domain
    {
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(Domain));
            }

            // The domain's ID is captured once here; later changes to the domain object do not
            // reach the provider.
            _domainIdProvider = new ConstantConfigurationDomainIdProvider(value.DomainId);
        }
    }

    /// <summary>
    /// Sets the configuration domain ID to include in the request.
    /// </summary>
    public string? DomainId
    {
        // Unlike Domain, a null ID is not rejected here; it is handed on to the constant provider
        // as given.
        set => _domainIdProvider = new ConstantConfigurationDomainIdProvider(value);
    }

    /// <summary>
    /// Gets or sets the provider for getting the current configuration domain ID.
    /// This overrides the <see cref="Domain"/> and <see cref="DomainId"/> properties.
    /// </summary>
    public IConfigurationDomainIdProvider? DomainIdProvider
    {
        get => _domainIdProvider;
        // Null is refused, so once a provider is set it cannot be cleared back to null through
        // this property.
        set => _domainIdProvider = value ?? throw new ArgumentNullException(nameof(DomainIdProvider));
    }
}
