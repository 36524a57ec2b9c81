/*
 * Runs a custom delegate like CustomTarget but swallows every exception from the write, so the
 * factory can use it as the last-resort dropped target without failures escaping.
 */
namespace Velletec.SysLog.Client.Targets;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

internal class SafeCustomTarget : CustomTarget
{
	public SafeCustomTarget(
		ISysLogLevelProvider sysLogLevelProvider,
		Func<IEnumerable<ISysLoggerItem>, CancellationToken, Task> custom)
		: base(sysLogLevelProvider, custom)
	{
	}

	public override async Task WriteAsync(
		IEnumerable<ISysLoggerItem> items,
		CancellationToken cancellationToken = default)
	{
		try
		{
			await base.WriteAsync(items, cancellationToken);
		}

		// ReSharper disable once EmptyGeneralCatchClause
		catch
		{
		}
	}
}
