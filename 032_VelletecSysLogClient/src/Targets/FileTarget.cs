namespace Velletec.SysLog.Client.Targets;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Appends formatted entries to the local file the URI names; writes are serialised so entries
/// from several threads do not interleave.
/// </summary>
internal class FileTarget : CustomTarget
{
	private readonly ISysLoggerItemFormatter _formatter;
	private readonly string _path;
	private readonly SemaphoreSlim _lock = new(1, 1);

	public FileTarget(ISysLoggerItemFormatter formatter, ISysLogLevelProvider sysLogLevelProvider, Uri uri)
		: base(sysLogLevelProvider, null)
	{
		_formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));

		if (uri is null)
		{
			throw new ArgumentNullException(nameof(uri));
		}

		_path = uri.LocalPath;
	}

	public override async Task WriteAsync(IEnumerable<ISysLoggerItem> items, CancellationToken cancellationToken = default)
	{
		var sb = new StringBuilder();

		foreach (var item in items)
		{
			var message = _formatter.Format(item);

			if (!string.IsNullOrWhiteSpace(message))
			{
				sb.AppendLine(message.TrimEnd());
			}
		}

		// A missing directory or a locked file throws, which lets a wrapping fallback take over.
		await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{
			await File.AppendAllTextAsync(_path, sb.ToString(), cancellationToken).ConfigureAwait(false);
		}
		finally
		{
			_lock.Release();
		}
	}

	public override void Dispose() => _lock.Dispose();
}
