/*
 * Common result shape: a ModifiedConfigurationStatus plus a message text.
 */
namespace Velletec.MetaService.Client.Abstractions
{
    public interface IModifiedConfigurationResult
    {
        ModifiedConfigurationStatus Status { get; }
        string Message { get; }
    }
}
