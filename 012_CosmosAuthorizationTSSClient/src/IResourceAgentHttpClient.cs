/*
 * Contract for asynchronously checking whether a user has any URL matching a filter.
 */
namespace Cosmos.Authorization.TSS.Client;

public interface IResourceAgentHttpClient
{
    Task<bool> HasAnyUrlAsync(
        string userId,
        string urlFilter,
        CancellationToken cancellationToken = default);
}
