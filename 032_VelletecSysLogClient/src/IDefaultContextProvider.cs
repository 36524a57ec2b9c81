/*
 * Supplies default context key/value pairs as a sequence on each Get call.
 */
using System.Collections.Generic;

namespace Velletec.SysLog.Client
{
    public interface IDefaultContextProvider
    {
        IEnumerable<KeyValuePair<string, string>> Get();
    }
}
