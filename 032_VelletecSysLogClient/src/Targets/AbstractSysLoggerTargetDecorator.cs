using Velletec.SysLog.Client.Abstractions;

namespace Velletec.SysLog.Client.Targets;

/// <summary>
/// Base decorator for SysLogger targets that provides lazy initialization and proper disposal.
/// </summary>
internal abstract class AbstractSysLoggerTargetDecorator : ISysLoggerTarget
{
    private readonly Lazy<ISysLoggerTarget> _target;
    /// <summary>
    /// Volatile so other threads see disposal promptly.
    /// </summary>
    private volatile bool _disposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="AbstractSysLoggerTargetDecorator"/> class.
    /// </summary>
    protected AbstractSysLoggerTargetDecorator()
    {
        // The factory runs on first use rather than here, so overrides of CreateTarget see fully
        // constructed derived state. The default Lazy mode runs it at most once across threads and
        // caches any exception it throws.
        _target = new Lazy<ISysLoggerTarget>(CreateTarget);
    }

    /// <summary>
    /// Creates the target instance. Called lazily on first access.
    /// </summary>
    /// <returns>The target instance to decorate.</returns>
    protected abstract ISysLoggerTarget CreateTarget();

    /// <inheritdoc />
    public virtual bool IsEnabled(SysLogLevel logLevel)
    {
        ThrowIfDisposed();
        return _target.Value.IsEnabled(logLevel);
    }

    /// <inheritdoc />
    public virtual async Task WriteAsync(IEnumerable<ISysLoggerItem> items, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        await _target.Value.WriteAsync(items, cancellationToken);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
        // After explicit disposal the finalizer has nothing left to do.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Destructor implementation to complete the disposal pattern.
    /// </summary>
    ~AbstractSysLoggerTargetDecorator()
    {
        Dispose(false);
    }

    /// <summary>
    /// Releases the unmanaged resources used by this instance and optionally disposes managed resources.
    /// </summary>
    /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
        // Repeated Dispose calls are no-ops.
        if (_disposed)
        {
            return;
        }

        // Checking IsValueCreated avoids building a target just to dispose it. The finalizer path
        // skips it because the managed target may already be finalized.
        if (disposing && _target.IsValueCreated)
        {
            _target.Value.Dispose();
        }

        _disposed = true;
    }

    /// <summary>
    /// Throws if the object has been disposed.
    /// </summary>
    protected virtual void ThrowIfDisposed()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
    }
}
