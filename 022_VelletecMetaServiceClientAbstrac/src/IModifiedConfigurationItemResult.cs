/*
 * Pairs a status-and-message result with the item change it reports on.
 */
namespace Velletec.MetaService.Client.Abstractions
{
    public interface IModifiedConfigurationItemResult : IModifiedConfigurationResult
    {
        IModifiedConfigurationItem Item { get; }
    }
}
