/*
 * A unit-testing switch plus the primary and secondary configuration source kinds to use.
 */
namespace Velletec.MetaService.Client.Options
{
    internal interface IUnitTestingOptions
    {
        bool Enabled { get; }
        
        ConfigurationSource PrimarySource { get; }
        
        ConfigurationSource SecondarySource { get; }
    }
}
