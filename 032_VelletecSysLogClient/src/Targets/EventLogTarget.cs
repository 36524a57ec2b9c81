namespace Velletec.SysLog.Client.Targets;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Abstractions;

/// <summary>
/// Writes formatted entries to the Windows Application event log, under the entry's application
/// key as event source. Where the machine has no event log the write throws, so a wrapping
/// fallback takes over the entries.
/// </summary>
internal class EventLogTarget : CustomTarget
{
	private const string LogName = "Application";

	private readonly ISysLoggerItemFormatter _formatter;

	public EventLogTarget(ISysLoggerItemFormatter formatter, ISysLogLevelProvider sysLogLevelProvider)
		: base(sysLogLevelProvider, null)
	{
		_formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
	}

	public override Task WriteAsync(IEnumerable<ISysLoggerItem> items, CancellationToken cancellationToken = default)
	{
		if (!OperatingSystem.IsWindows())
		{
			throw new PlatformNotSupportedException("The event log is only available on Windows.");
		}

		foreach (var item in items)
		{
			using var eventLog = new EventLog(LogName) { Source = item.ApplicationKey };
			eventLog.WriteEntry(_formatter.Format(item), ToEntryType(item.LogLevel));
		}

		return Task.CompletedTask;
	}

	private static EventLogEntryType ToEntryType(SysLogLevel logLevel) => logLevel switch
	{
		<= SysLogLevel.Error => EventLogEntryType.Error,
		SysLogLevel.Warning => EventLogEntryType.Warning,
		_ => EventLogEntryType.Information
	};
}
