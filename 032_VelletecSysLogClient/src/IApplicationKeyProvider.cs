/*
 * Supplies the application key string through a single Get call.
 */
namespace Velletec.SysLog.Client
{
    public interface IApplicationKeyProvider
    {
        string Get();
    }
}
