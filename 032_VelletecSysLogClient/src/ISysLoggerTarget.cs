/*
 * An output that reports whether a level is enabled, writes item batches asynchronously, and is
 * disposed when finished.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Velletec.SysLog.Client.Abstractions;

namespace Velletec.SysLog.Client
{
    internal interface ISysLoggerTarget : IDisposable
    {
        bool IsEnabled(SysLogLevel logLevel);

        Task WriteAsync(IEnumerable<ISysLoggerItem> items, CancellationToken cancellationToken = default);
    }
}
