/*
 * Writes each item's formatted text to the console, one line per item.
 */
namespace Velletec.SysLog.Client.Targets;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Console = System.Console;

internal class StdoutTarget : CustomTarget
{
	private readonly ISysLoggerItemFormatter _formatter;

	/// <summary>
	/// The base gets no custom delegate; this class supplies its own WriteAsync.
	/// </summary>
	public StdoutTarget(ISysLoggerItemFormatter formatter, ISysLogLevelProvider sysLogLevelProvider)
		: base(sysLogLevelProvider, null)
	{
		_formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
	}

	public override Task WriteAsync(IEnumerable<ISysLoggerItem> items, CancellationToken cancellationToken = default)
	{
		foreach (var item in items)
		{
			var message = _formatter.Format(item);

			// Blank or whitespace-only formatter output is skipped rather than printed as an empty
			// line.
			if (!string.IsNullOrWhiteSpace(message))
			{
				Console.WriteLine(message);
			}
		}

		// All work is done synchronously, and the cancellation token is not consulted.
		return Task.CompletedTask;
	}
}
