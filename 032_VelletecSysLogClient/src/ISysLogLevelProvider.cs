/*
 * Supplies a log level value through a single Get call.
 */
using Velletec.SysLog.Client.Abstractions;

namespace Velletec.SysLog.Client
{
    public interface ISysLogLevelProvider
    {
        SysLogLevel Get();
    }
}
