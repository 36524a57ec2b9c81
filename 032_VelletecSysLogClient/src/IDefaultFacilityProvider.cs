/*
 * Supplies the default facility value through a single Get call.
 */
using Velletec.SysLog.Client.Abstractions;

namespace Velletec.SysLog.Client
{
    public interface IDefaultFacilityProvider
    {
        SysLogFacility Get();
    }
}
