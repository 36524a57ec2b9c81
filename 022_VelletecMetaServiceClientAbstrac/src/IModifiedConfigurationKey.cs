/*
 * A pending change whose target is a configuration key rather than an item.
 */
namespace Velletec.MetaService.Client.Abstractions
{
    public interface IModifiedConfigurationKey : IModifiedConfiguration
    {
        IConfigurationKey Key { get; }
    }
}
