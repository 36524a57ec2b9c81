/*
 * Supplies ISecurityService instances: for an explicit host, port and domain, with no arguments,
 * or asynchronously by domain id.
 */
using System.Threading.Tasks;

namespace Velletec.TSS.Client.Abstractions
{
    public interface ISecurityManager
    {
        ISecurityService GetSecurityService(string tssHost, int tssPort, string tssDomain);

        ISecurityService GetSecurityService();

        Task<ISecurityService> GetSecurityServiceAsync(string domainId);
    }
}
