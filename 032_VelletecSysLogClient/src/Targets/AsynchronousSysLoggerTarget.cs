namespace Velletec.SysLog.Client.Targets;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Abstractions;
using Options;

/// <summary>
/// Queues entries and writes them on a background task in batches of at most
/// MaxItemsToWriteAtOnce. A full queue (QueueSize; null means unbounded) either makes the caller
/// wait (BlockWhenQueueIsFull) or rejects the entries with a <see cref="TargetWriteException"/>.
/// Disposal completes the queue and waits until it is written out.
/// </summary>
internal class AsynchronousSysLoggerTarget : ISysLoggerTarget
{
	private readonly Channel<ISysLoggerItem> _channel;
	private readonly IAsynchronousOptions _options;
	private readonly ISysLoggerTarget _target;
	private readonly Task _worker;
	private int _disposed;

	public AsynchronousSysLoggerTarget(ISysLoggerTarget target, IAsynchronousOptions options)
	{
		_target = target ?? throw new ArgumentNullException(nameof(target));
		_options = options ?? throw new ArgumentNullException(nameof(options));

		_channel = options.QueueSize is { } queueSize
			? Channel.CreateBounded<ISysLoggerItem>(new BoundedChannelOptions(queueSize)
			{
				FullMode = BoundedChannelFullMode.Wait,
				SingleReader = true
			})
			: Channel.CreateUnbounded<ISysLoggerItem>(new UnboundedChannelOptions { SingleReader = true });

		_worker = Task.Run(ProcessQueueAsync);
	}

	public bool IsEnabled(SysLogLevel logLevel) => _target.IsEnabled(logLevel);

	public async Task WriteAsync(IEnumerable<ISysLoggerItem> items, CancellationToken cancellationToken = default)
	{
		List<ISysLoggerItem> rejected = null;

		foreach (var item in items)
		{
			if (_channel.Writer.TryWrite(item))
			{
				continue;
			}

			if (_options.BlockWhenQueueIsFull && Volatile.Read(ref _disposed) == 0)
			{
				try
				{
					await _channel.Writer.WriteAsync(item, cancellationToken).ConfigureAwait(false);
					continue;
				}
				catch (ChannelClosedException)
				{
				}
			}

			(rejected ??= new List<ISysLoggerItem>()).Add(item);
		}

		if (rejected is not null)
		{
			throw new TargetWriteException(rejected);
		}
	}

	public void Dispose()
	{
		if (Interlocked.Exchange(ref _disposed, 1) != 0)
		{
			return;
		}

		_channel.Writer.TryComplete();
		_worker.GetAwaiter().GetResult();
		_target.Dispose();
	}

	private async Task ProcessQueueAsync()
	{
		var maxItems = Math.Max(1, _options.MaxItemsToWriteAtOnce);
		var reader = _channel.Reader;

		while (await reader.WaitToReadAsync().ConfigureAwait(false))
		{
			var batch = new List<ISysLoggerItem>(maxItems);

			while (batch.Count < maxItems && reader.TryRead(out var item))
			{
				batch.Add(item);
			}

			try
			{
				await _target.WriteAsync(batch).ConfigureAwait(false);
			}
			// The wrapped target carries its own fallback chain; whatever still fails here has no
			// caller to go back to.
			catch
			{
			}
		}
	}
}
