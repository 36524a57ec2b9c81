/*
 * Plain settings for queued asynchronous writing; the defaults are enabled, no blocking when the
 * queue is full, a 10,000-item queue and 20 items per write.
 */
namespace Velletec.SysLog.Client.Options;

public class AsynchronousOptions : IAsynchronousOptions
{
	public const int DefaultMaxItemsToWriteAtOnce = 20;
	public const int DefaultQueueSize = 10_000;

	public bool BlockWhenQueueIsFull { get; set; }

	public bool Enabled { get; set; } = true;

	public int MaxItemsToWriteAtOnce { get; set; } = DefaultMaxItemsToWriteAtOnce;

	public int? QueueSize { get; set; } = DefaultQueueSize;
}
