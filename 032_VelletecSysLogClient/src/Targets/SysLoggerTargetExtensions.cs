namespace Velletec.SysLog.Client.Targets;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Writing that reports what a target failed to write, for targets that pass those entries on.
/// </summary>
internal static class SysLoggerTargetExtensions
{
	/// <summary>
	/// Returns null when the target wrote everything; otherwise the failed items of a
	/// <see cref="TargetWriteException"/>, or all entries on any other exception.
	/// </summary>
	public static async Task<IEnumerable<ISysLoggerItem>?> TryWriteAsync(
		this ISysLoggerTarget target,
		IReadOnlyCollection<ISysLoggerItem> items,
		CancellationToken cancellationToken)
	{
		try
		{
			await target.WriteAsync(items, cancellationToken).ConfigureAwait(false);
			return null;
		}
		catch (TargetWriteException exception)
		{
			return exception.FailedItems;
		}
		catch (Exception)
		{
			return items;
		}
	}
}
