/*
 * Supplies the default source string through a single Get call.
 */
namespace Velletec.SysLog.Client
{
    public interface IDefaultSourceProvider
    {
        string Get();
    }
}
