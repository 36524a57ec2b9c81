namespace Velletec.MetaService.Client.Sources;

/// <summary>
/// Decorates a given configuration source; every member forwards to it unless a subclass overrides
/// it.
/// </summary>
internal class ConfigurationSourceDecorator : AbstractConfigurationSourceDecorator
{
    private readonly IConfigurationSource _configurationSource;

    public ConfigurationSourceDecorator(IConfigurationSource configurationSource)
    {
        _configurationSource = configurationSource ?? throw new ArgumentNullException(nameof(configurationSource));
    }

    /// <inheritdoc/>
    protected override IConfigurationSource CreateSource() => _configurationSource;
}
