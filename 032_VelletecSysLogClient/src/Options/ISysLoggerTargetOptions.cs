/*
 * Read-only view of the output settings: targets, fallback target, asynchronous settings, and the
 * custom and dropped write delegates.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Velletec.SysLog.Client.Options
{
    internal interface ISysLoggerTargetOptions
    {
        IAsynchronousOptions Asynchronous { get; }
        
        Func<IEnumerable<ISysLoggerItem>, CancellationToken, Task> Custom { get; }
        
        Func<IEnumerable<ISysLoggerItem>, CancellationToken, Task> Dropped { get; }
        
        SysLoggerTarget FallbackTo { get; }

        IReadOnlyList<SysLoggerTarget> Targets { get; }

        /// <summary>
        /// The shown implementation returns the target's registered formatter, or the fallback
        /// formatter when no formatter is registered.
        /// </summary>
        ISysLoggerItemFormatter GetFormatter(SysLoggerTarget target);
    }
}
