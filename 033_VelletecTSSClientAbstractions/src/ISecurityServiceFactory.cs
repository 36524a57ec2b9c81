/*
 * Builds ISecurityService instances for a host, port and domain; the second overload also takes a
 * domain id.
 */
namespace Velletec.TSS.Client.Abstractions
{
    public interface ISecurityServiceFactory
    {
        ISecurityService CreateSecurityService(string tssHost, int tssPort, string tssDomain);

        ISecurityService CreateSecurityService(string domainId, string tssHost, int tssPort, string tssDomain);
    }
}
