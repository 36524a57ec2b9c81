/*
 * Mutable output settings that the fluent extensions write, exposed read-only through
 * ISysLoggerTargetOptions. By default they write to SysLog only, fall back to EventLog, and use
 * no-op custom and dropped delegates. Formatters are chosen per target, with the legacy formatter
 * as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Velletec.SysLog.Client.Formatters;

namespace Velletec.SysLog.Client.Options
{
    public class SysLoggerTargetOptions : ISysLoggerTargetOptions
    {
        private ISysLoggerItemFormatter _fallbackFormatter;

        public SysLoggerTargetOptions()
        {
            _fallbackFormatter = new LegacySysLoggerItemFormatter();
        }

        public AsynchronousOptions Asynchronous { get; set; } = new();

        public Func<IEnumerable<ISysLoggerItem>, CancellationToken, Task> Custom { get; set; } = (_, _) => Task.CompletedTask;

        public Func<IEnumerable<ISysLoggerItem>, CancellationToken, Task> Dropped { get; set; } = (_, _) => Task.CompletedTask;

        public SysLoggerTarget FallbackTo { get; set; } = SysLoggerTarget.EventLog;

        /// <summary>
        /// Only EventLog, File and Stdout have entries, so SysLog, Custom, Dropped and Null resolve
        /// to FallbackFormatter in GetFormatter.
        /// </summary>
        public IDictionary<SysLoggerTarget, ISysLoggerItemFormatter> Formatters { get; } =
            new Dictionary<SysLoggerTarget, ISysLoggerItemFormatter>
            {
                [SysLoggerTarget.EventLog] = new LegacySysLoggerItemFormatter(),
                [SysLoggerTarget.File] = new LegacySysLoggerItemFormatter(),
                [SysLoggerTarget.Stdout] = new SimpleSysLoggerItemFormatter(singleLine: false)
            };

        public IList<SysLoggerTarget> Targets { get; } = new List<SysLoggerTarget>
        {
            SysLoggerTarget.SysLog
        };

        public ISysLoggerItemFormatter FallbackFormatter
        {
            get => _fallbackFormatter;
            set => _fallbackFormatter = value ?? throw new ArgumentNullException(nameof(value));
        }

        IAsynchronousOptions ISysLoggerTargetOptions.Asynchronous => Asynchronous;

        /// <summary>
        /// ReadOnlyCollection wraps the live list instead of copying it, so later changes to
        /// Targets show through a view returned earlier.
        /// </summary>
        IReadOnlyList<SysLoggerTarget> ISysLoggerTargetOptions.Targets => new ReadOnlyCollection<SysLoggerTarget>(Targets);

        public ISysLoggerItemFormatter GetFormatter(SysLoggerTarget target)
        {
            // A missing key and a null entry both fall through to FallbackFormatter, which cannot
            // be null, so this method never returns null.
            Formatters.TryGetValue(target, out var formatter);
            return formatter ?? FallbackFormatter;
        }
    }
}
