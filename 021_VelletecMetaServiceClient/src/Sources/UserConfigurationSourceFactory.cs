/*
 * Picks the user configuration source the decorator base works with. When unit testing is enabled
 * it builds the in-memory source from the memory options. Otherwise it builds the service-backed
 * source, or an empty source when the service URI matches the fixed file URI tested below.
 */
using Velletec.MetaService.Client.Options;

namespace Velletec.MetaService.Client.Sources;

internal class UserConfigurationSourceFactory : AbstractUserConfigurationSourceDecorator
{
    private readonly IApplicationKeyProvider _applicationKeyProvider;
    private readonly IMemorySourceOptions _memorySourceOptions;
    private readonly IMetaServiceUriProvider _metaServiceUriProvider;
    private readonly IUnitTestingOptions _unitTestingOptions;

    public UserConfigurationSourceFactory(IApplicationKeyProvider? applicationKeyProvider, IMetaServiceUriProvider? metaServiceUriProvider,
               IMemorySourceOptions? memorySourceOptions, IUnitTestingOptions? unitTestingOptions)
    {
        // All four dependencies are required, even though each branch uses only some of them.
        _applicationKeyProvider = applicationKeyProvider ?? throw new ArgumentNullException(nameof(applicationKeyProvider));
        _metaServiceUriProvider = metaServiceUriProvider ?? throw new ArgumentNullException(nameof(metaServiceUriProvider));
        _memorySourceOptions = memorySourceOptions ?? throw new ArgumentNullException(nameof(memorySourceOptions));
        _unitTestingOptions = unitTestingOptions ?? throw new ArgumentNullException(nameof(unitTestingOptions));
    }

    /// <inheritdoc />
    protected override IUserConfigurationSource CreateSource()
    {
        return _unitTestingOptions.Enabled ? CreateMemorySource() : CreateMetaServiceSource();
    }

    private IUserConfigurationSource CreateMemorySource()
    {
        return new SimpleMemoryConfigurationSource(_memorySourceOptions);
    }

    private IUserConfigurationSource CreateMetaServiceSource()
    {
        // The URI is read each time a source is created and compared ignoring case. A null URI
        // never matches, so it falls through to MetaServiceSource.
        return string.Equals(_metaServiceUriProvider.Get()?.AbsoluteUri, "file://dev/null", StringComparison.OrdinalIgnoreCase)
            ? new EmptyConfigurationSource()
            : new MetaServiceSource(_applicationKeyProvider, _metaServiceUriProvider);
    }
}
