/*
 * Pairs a status-and-message result with the key change it reports on.
 */
namespace Velletec.MetaService.Client.Abstractions
{
    public interface IModifiedConfigurationKeyResult : IModifiedConfigurationResult
    {
        IModifiedConfigurationKey Key { get; }
    }
}
