namespace Velletec.MetaService.Client.Events
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The base class for <see cref="IEventsMonitor{T}"/> implementations. This class ensures that 
    /// listeners have the same event context type.
    /// </summary>
    public class EventsBase
    {
        /// <summary>
        /// The disposables related to <see cref="Events"/>.
        /// All disposables are disposed simultaneously when this object is being disposed.
        /// </summary>
        protected sealed class Disposables : IDisposable
        {
            private readonly IReadOnlyList<IDisposable> _disposables;

            /// <summary>
            /// Initializes a new instance of the <see cref="Disposables"/> class.
            /// </summary>
            /// <param name="disposables">The disposables.</param>
            public Disposables(params IDisposable[] disposables)
            {
                if (disposables == null)
                {
                    // A null array is treated as empty so Dispose has nothing to do.
                    disposables = new IDisposable[] { };
                }

                // Null entries are filtered out, which lets callers pass optional parts such as a
                // missing Cache or Reset group.
                this._disposables = disposables
                    .Where(IsNotNull)
                    .ToList();
            }

            /// <inheritdoc cref="IDisposable.Dispose" />
            public void Dispose()
            {
                foreach (var disposable in this._disposables)
                {
                    // Disposal runs in order with no catch, so an exception from one item leaves
                    // the later items undisposed.
                    disposable.Dispose();
                }
            }

            private static bool IsNotNull(IDisposable disposable) => disposable != null;
        }

        /// <summary>
        /// The class used by the <see cref="Events.OnEvent(Action{EventContext})"/>.
        /// It allows to register the event listener upon constructor and unregister is when <see cref="Dispose"/>
        /// is called.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="EventContext"/>.</typeparam>
        protected sealed class OnEventDisposable<T> : IDisposable where T : EventContext
        {
            private readonly Action<T> _listener;
            private readonly Action<Action<T>> _unsubscribeAction;

            /// <summary>
            /// Initializes a new instance of the <see cref="OnEventDisposable{T}"/> class.
            /// </summary>
            /// <param name="subscribeAction">The action used to subscribe <paramref name="listener"/>.</param>
            /// <param name="unsubscribeAction">The action used to unsubscribe <paramref name="listener"/>.</param>
            /// <param name="listener">The event listener.</param>
            public OnEventDisposable(Action<Action<T>> subscribeAction, Action<Action<T>> unsubscribeAction, Action<T> listener)
            {
                if (subscribeAction == null)
                {
                    throw new ArgumentNullException(nameof(subscribeAction));
                }

                // The unsubscribe action is checked before subscribing so a bad argument never
                // leaves a listener attached.
                this._unsubscribeAction = unsubscribeAction ?? throw new ArgumentNullException(nameof(unsubscribeAction));
                // A null listener becomes a no-op so OnEvent can always call it.
                this._listener = listener ?? ((T _) => { });

                // The wrapper method, not the raw listener, is subscribed; Dispose removes that
                // same delegate, so the same listener can be registered twice and each
                // registration removed on its own.
                subscribeAction(this.OnEvent);
            }

            /// <inheritdoc cref="IDisposable.Dispose" />
            public void Dispose()
            {
                // A second Dispose tries removing a delegate already gone, which event removal
                // ignores.
                this._unsubscribeAction(this.OnEvent);
            }

            private void OnEvent(T context)
            {
                this._listener(context);
            }
        }
    }
}
