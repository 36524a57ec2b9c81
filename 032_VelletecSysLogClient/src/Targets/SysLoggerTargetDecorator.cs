/*
 * Decorator around one target instance that is given to its protected constructor and returned
 * unchanged by CreateTarget.
 */
namespace Velletec.SysLog.Client.Targets;

using System;

internal class SysLoggerTargetDecorator : AbstractSysLoggerTargetDecorator
{
	private readonly ISysLoggerTarget _target;

	protected SysLoggerTargetDecorator(ISysLoggerTarget target)
	{
		_target = target ?? throw new ArgumentNullException(nameof(target));
	}

	protected override ISysLoggerTarget CreateTarget() => _target;
}
