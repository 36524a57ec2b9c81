/*
 * Builds the target chain from options. In unit-testing mode it returns the configured target
 * alone. Otherwise it combines the listed targets and pairs them with a fallback target. It can
 * wrap that pair in an asynchronous target, and it finally adds a dropped target that swallows its
 * own errors. Each target kind is created through a lookup table of factory methods, and the file
 * and service targets both read the shared URI provider.
 */
namespace Velletec.SysLog.Client.Targets;

using System;
using System.Collections.Generic;
using System.Linq;
using Options;
using SysLog.Client.Targets;

internal class SysLoggerTargetFactory : AbstractSysLoggerTargetDecorator
{
	private readonly ISysLoggerTargetOptions _sysLoggerTargetOptions;
	private readonly ISysLogLevelProvider _sysLogLevelProvider;
	private readonly ISysLogUriProvider _sysLogUriProvider;
	private readonly IUnitTestingOptions _unitTestingOptions;
	/// <summary>
	/// Keyed by target kind; a kind missing from the table makes the indexer throw
	/// KeyNotFoundException.
	/// </summary>
	private readonly IDictionary<SysLoggerTarget, Func<ISysLoggerTarget>> _targetFactory;

	public SysLoggerTargetFactory(
		ISysLoggerTargetOptions sysLoggerTargetOptions,
		ISysLogLevelProvider sysLogLevelProvider,
		ISysLogUriProvider sysLogUriProvider,
		IUnitTestingOptions unitTestingOptions)
	{
		_sysLoggerTargetOptions = sysLoggerTargetOptions ?? throw new ArgumentNullException(nameof(sysLoggerTargetOptions));
		_sysLogLevelProvider = sysLogLevelProvider ?? throw new ArgumentNullException(nameof(sysLogLevelProvider));
		_sysLogUriProvider = sysLogUriProvider ?? throw new ArgumentNullException(nameof(sysLogUriProvider));
		_unitTestingOptions = unitTestingOptions ?? throw new ArgumentNullException(nameof(unitTestingOptions));

		_targetFactory =
			new Dictionary<SysLoggerTarget, Func<ISysLoggerTarget>>
			{
				{ SysLoggerTarget.Custom, CreateCustomTarget },
				{ SysLoggerTarget.Dropped, CreateDroppedTarget },
				{ SysLoggerTarget.EventLog, CreateEventLogTarget },
				{ SysLoggerTarget.File, CreateFileTarget },
				{ SysLoggerTarget.Null, CreateNullTarget },
				{ SysLoggerTarget.SysLog, CreateSysLogTarget },
				{ SysLoggerTarget.Stdout, CreateStdoutTarget }
			};
	}

	protected override ISysLoggerTarget CreateTarget()
	{
		// Unit-testing mode skips all fallback, asynchronous and dropped wrapping.
		if (_unitTestingOptions.Enabled)
		{
			return CreateTarget(_unitTestingOptions.Target);
		}

		var availableTargets = _sysLoggerTargetOptions.Targets;

		// Any count other than one, including zero, yields a MultipleSysLoggerTargets; an empty
		// list gives one with no members.
		var primaryTarget = availableTargets.Count != 1
			? new MultipleSysLoggerTargets(availableTargets.Select(CreateTarget))
			: CreateTarget(availableTargets[0]);

		var fallbackTarget = CreateTarget(_sysLoggerTargetOptions.FallbackTo);

		if (_sysLoggerTargetOptions.Asynchronous.Enabled)
		{
			// With async on, the result is Fallback(Fallback(Async(Fallback(Fallback(primary,
			// fallback), dropped)), fallback), dropped), with one fallback instance shared inside
			// and outside the queue.
			primaryTarget =
				new AsynchronousSysLoggerTarget(AddFallbackToDroppedTarget(new FallbackTarget(primaryTarget, fallbackTarget)),
					_sysLoggerTargetOptions.Asynchronous);
		}

		return AddFallbackToDroppedTarget(new FallbackTarget(primaryTarget, fallbackTarget));
	}

	private ISysLoggerTarget AddFallbackToDroppedTarget(ISysLoggerTarget target)
	{
		// A new SafeCustomTarget is made on each call, so the asynchronous chain holds two around
		// the same Dropped delegate.
		var droppedTarget = new SafeCustomTarget(_sysLogLevelProvider, _sysLoggerTargetOptions.Dropped);

		return new FallbackTarget(target, droppedTarget);
	}

	private ISysLoggerTarget CreateTarget(SysLoggerTarget target) => _targetFactory[target]();

	private ISysLoggerTarget CreateCustomTarget() => new CustomTarget(_sysLogLevelProvider, _sysLoggerTargetOptions.Custom);

	/// <summary>
	/// Used when Dropped is listed as a target or fallback; it is a plain CustomTarget, not the
	/// SafeCustomTarget added to the chain.
	/// </summary>
	private ISysLoggerTarget CreateDroppedTarget() => new CustomTarget(_sysLogLevelProvider, _sysLoggerTargetOptions.Dropped);

	private ISysLoggerTarget CreateEventLogTarget() => new EventLogTarget(
		_sysLoggerTargetOptions.GetFormatter(SysLoggerTarget.EventLog),
		_sysLogLevelProvider);

	private ISysLoggerTarget CreateFileTarget() => CreateFileTarget(_sysLogUriProvider.Get());

	private ISysLoggerTarget CreateFileTarget(Uri uri) => new FileTarget(
		_sysLoggerTargetOptions.GetFormatter(SysLoggerTarget.File),
		_sysLogLevelProvider,
		uri);

	private ISysLoggerTarget CreateNullTarget() => new NullTarget(_sysLogLevelProvider);

	private ISysLoggerTarget CreateStdoutTarget() => new StdoutTarget(
		_sysLoggerTargetOptions.GetFormatter(SysLoggerTarget.Stdout),
		_sysLogLevelProvider);

	private ISysLoggerTarget CreateSysLogTarget()
	{
		// The URI is read when the target is built, and the two special addresses are checked
		// before the general file case.
		var uri = _sysLogUriProvider.Get();

		if (string.Equals(uri.AbsoluteUri, "file://dev/null", StringComparison.OrdinalIgnoreCase))
		{
			return CreateTarget(SysLoggerTarget.Null);
		}

		if (string.Equals(uri.AbsoluteUri, "file://dev/stdout", StringComparison.OrdinalIgnoreCase))
		{
			return CreateTarget(SysLoggerTarget.Stdout);
		}

		// Any other file URI is handed to a FileTarget.
		if (uri.IsFile)
		{
			return CreateFileTarget(uri);
		}

		// Any non-file URI means the HTTP service target, which reads the URI provider again
		// itself.
		return new SysLogTarget(_sysLogLevelProvider, _sysLogUriProvider);
	}
}
