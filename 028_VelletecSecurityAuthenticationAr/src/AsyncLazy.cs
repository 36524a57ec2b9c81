using System;
using System.Threading.Tasks;

namespace Velletec.Security.Authentication.Artifact.Client
{
    /// <summary>
    /// Provides support for asynchronous lazy initialization with retry on failure logic.
    /// </summary>
    /// <typeparam name="T">
    /// Specifies the type of object that is being asynchronously lazily initialized.
    /// </typeparam>
    internal sealed class AsyncLazy<T>
    {
        private readonly Func<Task<T>> _valueFactory;
        private readonly object _sync = new();
        private Lazy<Task<T>> _instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncLazy{T}"/> class.
        /// </summary>
        /// <param name="valueFactory">
        /// The delegate that is invoked to produce the lazily initialized value when it is needed.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="valueFactory"/> is null.
        /// </exception>
        public AsyncLazy(Func<Task<T>> valueFactory)
        {
            if (valueFactory == null) throw new ArgumentNullException(nameof(valueFactory));
            // The factory is wrapped before the first Lazy is built, so every Lazy created later
            // uses the same retrying wrapper.
            _valueFactory = RetryOnFailure(valueFactory);
            // Lazy's default thread-safe mode runs the factory once, so concurrent callers share a
            // single task.
            _instance = new Lazy<Task<T>>(_valueFactory);
        }

        /// <summary>Gets whether the initialization logic has already started execution.</summary>
        public bool IsStarted
        {
            get
            {
                lock (_sync)
                {
                    // Read under the lock because a failed run may swap _instance at the same
                    // time.
                    return _instance.IsValueCreated;
                }
            }
        }

        /// <summary>
        /// Gets the task object representing the asynchronous operation.
        /// </summary>
        public Task<T> Task
        {
            get
            {
                lock (_sync)
                {
                    return _instance.Value;
                }
            }
        }

        /// <summary>
        /// After a failed run the cached Lazy is replaced, so the next caller starts a new attempt
        /// instead of getting the faulted task again. Callers already awaiting the failed task
        /// still see the exception.
        /// </summary>
        private Func<Task<T>> RetryOnFailure(Func<Task<T>> valueFactory)
        {
            return async () =>
            {
                try
                {
                    return await valueFactory();
                }
                catch
                {
                    lock (_sync)
                    {
                        // The new Lazy holds the wrapped factory, so later failures also reset.
                        _instance = new Lazy<Task<T>>(_valueFactory);
                    }

                    throw;
                }
            };
        }
    }
}
