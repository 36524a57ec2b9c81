namespace Velletec.SysLog.Client.Targets;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Abstractions;

/// <summary>
/// Writes to the primary target and hands what it failed to write to the fallback: the failed
/// items of a <see cref="TargetWriteException"/>, or all entries on any other exception. Failures
/// of the fallback reach the caller, so chains can be built of these.
/// </summary>
internal class FallbackTarget : ISysLoggerTarget
{
	private readonly ISysLoggerTarget _fallback;
	private readonly ISysLoggerTarget _primary;

	public FallbackTarget(ISysLoggerTarget primary, ISysLoggerTarget fallback)
	{
		_primary = primary ?? throw new ArgumentNullException(nameof(primary));
		_fallback = fallback ?? throw new ArgumentNullException(nameof(fallback));
	}

	/// <summary>
	/// The primary target decides which levels are written at all.
	/// </summary>
	public bool IsEnabled(SysLogLevel logLevel) => _primary.IsEnabled(logLevel);

	public async Task WriteAsync(IEnumerable<ISysLoggerItem> items, CancellationToken cancellationToken = default)
	{
		// Materialised once, as the entries may have to be enumerated a second time.
		var failedItems = await _primary.TryWriteAsync(items.ToList(), cancellationToken).ConfigureAwait(false);

		if (failedItems is not null)
		{
			await _fallback.WriteAsync(failedItems, cancellationToken).ConfigureAwait(false);
		}
	}

	public void Dispose()
	{
		// The primary goes first: a queue flushes its entries, and their fallbacks, on disposal.
		_primary.Dispose();
		_fallback.Dispose();
	}
}
