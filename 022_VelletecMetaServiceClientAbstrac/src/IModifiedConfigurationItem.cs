/*
 * A pending item change that carries the item, its culture and an overwrite flag.
 */
namespace Velletec.MetaService.Client.Abstractions
{
    public interface IModifiedConfigurationItem : IModifiedConfiguration
    {
        Culture Culture { get; }
        IConfigurationItem Item { get; }
        bool OverrideExisting { get; }
    }
}
