/*
 * Contract that returns an authorization reader for a given domain id.
 */
namespace Cosmos.Authorization.TSS.Client;

public interface ITssAuthorizationReaderFacadeFactory
{
    ITssAuthorizationReader CreateTssAuthorizationReader(
        string domainId);
}
