/*
 * Holds unit-testing settings, off by default; the primary and secondary sources default to the
 * public constants, the same values UseInUnitTesting uses as its parameter defaults.
 */
namespace Velletec.MetaService.Client.Options;

public class UnitTestingOptions : IUnitTestingOptions
{
    public const ConfigurationSource DefaultPrimarySource = ConfigurationSource.Developer;
    public const ConfigurationSource DefaultSecondarySource = ConfigurationSource.Empty;

    public bool Enabled { get; set; }

    public ConfigurationSource PrimarySource { get; set; } = DefaultPrimarySource;

    public ConfigurationSource SecondarySource { get; set; } = DefaultSecondarySource;
}
