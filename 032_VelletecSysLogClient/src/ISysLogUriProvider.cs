/*
 * Supplies a Uri through Get; the SysLogUri option setters store implementations of it.
 */
using System;

namespace Velletec.SysLog.Client
{
    public interface ISysLogUriProvider
    {
        Uri Get();
    }
}
