/*
 * Carries the items a target failed to write; a null list becomes empty, so FailedItems is never
 * null.
 */
namespace Velletec.SysLog.Client.Targets;

using System;
using System.Collections.Generic;
using System.Linq;

internal class TargetWriteException : Exception
{
	public TargetWriteException(IEnumerable<ISysLoggerItem> failedItems) =>
		FailedItems = failedItems ?? Enumerable.Empty<ISysLoggerItem>();

	public IEnumerable<ISysLoggerItem> FailedItems { get; }
}
