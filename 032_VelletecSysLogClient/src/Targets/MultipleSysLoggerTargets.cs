namespace Velletec.SysLog.Client.Targets;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Abstractions;

/// <summary>
/// Writes each entry to every target that accepts its level. Entries a target failed to write are
/// reported together in one <see cref="TargetWriteException"/> after all targets were tried.
/// </summary>
internal class MultipleSysLoggerTargets : ISysLoggerTarget
{
	private readonly IReadOnlyList<ISysLoggerTarget> _targets;

	public MultipleSysLoggerTargets(IEnumerable<ISysLoggerTarget> targets)
	{
		_targets = (targets ?? throw new ArgumentNullException(nameof(targets))).ToList();
	}

	/// <summary>
	/// With no targets no level is enabled.
	/// </summary>
	public bool IsEnabled(SysLogLevel logLevel) => _targets.Any(x => x.IsEnabled(logLevel));

	public async Task WriteAsync(IEnumerable<ISysLoggerItem> items, CancellationToken cancellationToken = default)
	{
		var list = items.ToList();
		var failedItems = new List<ISysLoggerItem>();

		foreach (var target in _targets)
		{
			var accepted = list.Where(x => target.IsEnabled(x.LogLevel)).ToList();

			if (accepted.Count == 0)
			{
				continue;
			}

			if (await target.TryWriteAsync(accepted, cancellationToken).ConfigureAwait(false) is { } failed)
			{
				failedItems.AddRange(failed);
			}
		}

		if (failedItems.Count > 0)
		{
			throw new TargetWriteException(failedItems.Distinct().ToList());
		}
	}

	public void Dispose()
	{
		foreach (var target in _targets)
		{
			target.Dispose();
		}
	}
}
