/*
 * Contracts for import engines that return ImportStatus results and share a settable
 * WriteReturnItem string callback. The standard engine imports from a path through an
 * ISecurityService asynchronously. The database engine works synchronously from a path or a
 * command sequence, given an untyped connection plus domain, user and role.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velletec.TSS.Client.Abstractions
{
    public delegate void WriteReturnItem(string item);

    public interface IImportEngine
    {
        WriteReturnItem WriteReturnItem {get; set;}
    }

    public interface IStandardImportEngine : IImportEngine
    {
        Task<IEnumerable<ImportStatus>> ImportAsync(ISecurityService securityService, string path);
    }

    public interface IDbImportEngine : IImportEngine
    {
        IEnumerable<ImportStatus> Import(object connection, string domain, string user, string role, string path);

        IEnumerable<ImportStatus> Import(object connection, string domain, string user, string role, IEnumerable<string> commands);
    }
}
