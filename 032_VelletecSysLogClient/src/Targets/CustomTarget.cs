namespace Velletec.SysLog.Client.Targets;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Abstractions;

/// <summary>
/// Hands entries to a delegate; the base of the targets that write somewhere themselves.
/// </summary>
internal class CustomTarget : ISysLoggerTarget
{
	private readonly Func<IEnumerable<ISysLoggerItem>, CancellationToken, Task> _custom;
	private readonly ISysLogLevelProvider _sysLogLevelProvider;

	/// <summary>
	/// The delegate may be null for subclasses that override WriteAsync; writing then does nothing.
	/// </summary>
	public CustomTarget(
		ISysLogLevelProvider sysLogLevelProvider,
		Func<IEnumerable<ISysLoggerItem>, CancellationToken, Task> custom)
	{
		_sysLogLevelProvider = sysLogLevelProvider ?? throw new ArgumentNullException(nameof(sysLogLevelProvider));
		_custom = custom;
	}

	/// <summary>
	/// Lower enum values are more severe, so a level passes when its value does not exceed the
	/// configured one.
	/// </summary>
	public virtual bool IsEnabled(SysLogLevel logLevel) => _sysLogLevelProvider.Get() >= logLevel;

	public virtual Task WriteAsync(IEnumerable<ISysLoggerItem> items, CancellationToken cancellationToken = default)
		=> _custom?.Invoke(items, cancellationToken) ?? Task.CompletedTask;

	public virtual void Dispose()
	{
	}
}
