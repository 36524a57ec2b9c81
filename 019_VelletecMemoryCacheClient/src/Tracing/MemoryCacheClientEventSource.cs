/*
 * Publishes client metrics as .NET EventCounters under the source name given in the attribute,
 * through one shared instance in Log. Command methods bump counters shown as rates per minute, and
 * each specific command also counts toward the overall commands counter. Connection and byte
 * figures live in plain fields changed with Interlocked calls; polling counters read them only
 * when a listener asks for values. Dispose releases the counters after the base source.
 */
using System.Diagnostics.Tracing;

namespace Velletec.MemoryCache.Client.Tracing;

[EventSource(Name = "Velletec-MemoryCacheClient")]
internal class MemoryCacheClientEventSource : EventSource
{
    /// <summary>
    /// Single shared instance that callers report through.
    /// </summary>
    public static readonly MemoryCacheClientEventSource Log = new();

    private readonly IncrementingEventCounter _commandCounter;
    private readonly IncrementingEventCounter _setCommandCounter;
    private readonly IncrementingEventCounter _getCommandCounter;
    private readonly IncrementingEventCounter _deleteCommandCounter;

    private readonly PollingCounter _connectionCounter;
    private readonly PollingCounter _freeConnectionCounter;
    private readonly PollingCounter _failedConnectionCounter;

    private readonly PollingCounter _bytesStoredCounter;
    private readonly PollingCounter _bytesFetchedCounter;

    private int _connections;
    private int _freeConnections;
    private int _failedConnections;

    private long _bytesStored;
    private long _bytesFetched;

    public MemoryCacheClientEventSource() : base(EventSourceSettings.EtwSelfDescribingEventFormat)
    {
        // An IncrementingEventCounter reports the sum of increments per interval, shown here as a
        // rate per minute.
        _commandCounter = new IncrementingEventCounter("commands", this)
        {
            DisplayName = "Commands",
            DisplayRateTimeScale = TimeSpan.FromMinutes(1)
        };

        _setCommandCounter = new IncrementingEventCounter("commands-set", this)
        {
            DisplayName = "Commands - Set",
            DisplayRateTimeScale = TimeSpan.FromMinutes(1)
        };

        _getCommandCounter = new IncrementingEventCounter("commands-get", this)
        {
            DisplayName = "Commands - Get",
            DisplayRateTimeScale = TimeSpan.FromMinutes(1)
        };

        _deleteCommandCounter = new IncrementingEventCounter("commands-delete", this)
        {
            DisplayName = "Commands - Delete",
            DisplayRateTimeScale = TimeSpan.FromMinutes(1)
        };

        // CompareExchange with 0 and 0 is an atomic read: it writes 0 only when the value is
        // already 0, so the field never changes.
        _connectionCounter = new PollingCounter("connections", this, () => Interlocked.CompareExchange(ref _connections, 0, 0))
        {
            DisplayName = "Connections"
        };

        _freeConnectionCounter = new PollingCounter("connections-free", this, () => Interlocked.CompareExchange(ref _freeConnections, 0, 0))
        {
            DisplayName = "Connections - Free"
        };


        _failedConnectionCounter = new PollingCounter("connections-failed", this, () => Interlocked.CompareExchange(ref _failedConnections, 0, 0))
        {
            DisplayName = "Connections - Failed"
        };

        // Interlocked.Read gives an untorn 64-bit read even where long writes are not atomic.
        // These byte figures are running totals that nothing here resets, not per-interval rates.
        _bytesStoredCounter = new PollingCounter("bytes-stored", this, () => Interlocked.Read(ref _bytesStored))
        {
            DisplayName = "Bytes Stored"
        };

        _bytesFetchedCounter = new PollingCounter("bytes-fetched", this, () => Interlocked.Read(ref _bytesFetched))
        {
            DisplayName = "Bytes Fetched"
        };
    }

    /// <summary>
    /// Each specific command method also calls Command, so "commands" equals set plus get plus
    /// delete plus any direct Command calls.
    /// </summary>
    internal void DeleteCommand()
    {
        Command();
        _deleteCommandCounter.Increment();
    }

    internal void GetCommand()
    {
        Command();
        _getCommandCounter.Increment();
    }

    internal void SetCommand()
    {
        Command();
        _setCommandCounter.Increment();
    }

    public void Command()
    {
        _commandCounter.Increment();
    }

    /// <summary>
    /// ClientConnected and ClientDisconnected must be paired, because the gauge is just increments
    /// minus decrements.
    /// </summary>
    public void ClientConnected()
    {
        Interlocked.Increment(ref _connections);
    }

    public void ClientDisconnected()
    {
        Interlocked.Decrement(ref _connections);
    }

    internal void IncrementFreeConnections()
    {
        Interlocked.Increment(ref _freeConnections);
    }

    internal void DecrementFreeConnections()
    {
        Interlocked.Decrement(ref _freeConnections);
    }

    internal void IncrementFailedConnections()
    {
        Interlocked.Increment(ref _failedConnections);
    }

    /// <summary>
    /// Takes an int but adds into a long, so the total can grow past the int range.
    /// </summary>
    internal void IncrementBytesStored(int b)
    {
        Interlocked.Add(ref _bytesStored, b);
    }

    internal void IncrementBytesFetched(int b)
    {
        Interlocked.Add(ref _bytesFetched, b);
    }

    /// <summary>
    /// Only a disposing call releases the counters; the finalizer path stops at the base source.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing)
        {
            _commandCounter.Dispose();
            _getCommandCounter.Dispose();
            _setCommandCounter.Dispose();
            _deleteCommandCounter.Dispose();

            _connectionCounter.Dispose();
            _freeConnectionCounter.Dispose();
            _failedConnectionCounter.Dispose();

            _bytesStoredCounter.Dispose();
            _bytesFetchedCounter.Dispose();
        }
    }
}
