/*
 * Read-only view of the queued-writing settings: on/off, batch size, queue bound, and whether to
 * block when full.
 */
namespace Velletec.SysLog.Client.Options
{
    internal interface IAsynchronousOptions
    {
        bool BlockWhenQueueIsFull { get; }

        bool Enabled { get; }

        int MaxItemsToWriteAtOnce { get; }

        int? QueueSize { get; }
    }
}
