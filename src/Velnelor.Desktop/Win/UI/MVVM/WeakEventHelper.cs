using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Velnelor.Desktop.Win.UI.MVVM
{
    /// <summary>
    /// Helper class for implementing weak event subscriptions to prevent memory leaks
    /// </summary>
    public static class WeakEventHelper
    {
        private static readonly ConditionalWeakTable<object, Dictionary<string, WeakReference>> _subscriptions =
            new ConditionalWeakTable<object, Dictionary<string, WeakReference>>();

        // Proxy handlers attached to each source, so they can be detached again
        private static readonly ConditionalWeakTable<object, Dictionary<string, Delegate>> _proxies =
            new ConditionalWeakTable<object, Dictionary<string, Delegate>>();

        // Keeps each handler delegate reachable exactly as long as its target object lives
        private static readonly ConditionalWeakTable<object, List<Delegate>> _handlerOwners =
            new ConditionalWeakTable<object, List<Delegate>>();

        /// <summary>
        /// Subscribe to an event using weak reference to prevent memory leaks
        /// </summary>
        /// <typeparam name="TEventArgs">The event args type</typeparam>
        /// <param name="source">The object with the event</param>
        /// <param name="eventName">The name of the event</param>
        /// <param name="handler">The event handler</param>
        public static void Subscribe<TEventArgs>(object source, string eventName, EventHandler<TEventArgs> handler)
            where TEventArgs : EventArgs
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (string.IsNullOrEmpty(eventName))
                throw new ArgumentException("Event name cannot be null or empty", nameof(eventName));

            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            var sourceType = source.GetType();
            // Only public events are found by name. A name that does not exist throws
            // ArgumentException before anything is stored.
            var eventInfo = sourceType.GetEvent(eventName);

            if (eventInfo == null)
                throw new ArgumentException($"Event '{eventName}' not found on type '{sourceType.Name}'", nameof(eventName));

            // Store weak reference to handler
            var subscriptions = _subscriptions.GetOrCreateValue(source);
            var weakHandler = new WeakReference(handler);
            _handlerOwners.GetOrCreateValue(handler.Target ?? source).Add(handler);
            // Subscribing again to the same event name overwrites the stored reference. The proxy
            // added earlier still reads the old weak reference.
            subscriptions[eventName] = weakHandler;

            // Create a proxy handler that checks if the original handler is still alive
            EventHandler<TEventArgs> proxyHandler = (sender, args) =>
            {
                if (weakHandler.Target is EventHandler<TEventArgs> originalHandler)
                {
                    originalHandler(sender, args);
                }
                else
                {
                    // Handler was garbage collected, unsubscribe
                    Unsubscribe<TEventArgs>(source, eventName);
                }
            };

            // Subscribe the proxy handler
            eventInfo.AddEventHandler(source, proxyHandler);
            _proxies.GetOrCreateValue(source)[eventName] = proxyHandler;
        }

        /// <summary>
        /// Unsubscribe from a weak event
        /// </summary>
        /// <param name="source">The object with the event</param>
        /// <param name="eventName">The name of the event</param>
        public static void Unsubscribe<TEventArgs>(object source, string eventName)
            where TEventArgs : EventArgs
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (string.IsNullOrEmpty(eventName))
                throw new ArgumentException("Event name cannot be null or empty", nameof(eventName));

            if (_subscriptions.TryGetValue(source, out var subscriptions) &&
                subscriptions.TryGetValue(eventName, out var weakHandler))
            {
                subscriptions.Remove(eventName);

                if (weakHandler.Target is Delegate handler &&
                    _handlerOwners.TryGetValue(handler.Target ?? source, out var owned))
                {
                    owned.Remove(handler);
                }

                if (_proxies.TryGetValue(source, out var proxies) &&
                    proxies.TryGetValue(eventName, out var proxy))
                {
                    source.GetType().GetEvent(eventName)?.RemoveEventHandler(source, proxy);
                    proxies.Remove(eventName);
                }

                if (subscriptions.Count == 0)
                {
                    _subscriptions.Remove(source);
                }
            }
        }

        /// <summary>
        /// Unsubscribe all weak events for a source object
        /// </summary>
        /// <param name="source">The object to clean up</param>
        public static void UnsubscribeAll(object source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Drops every stored weak reference for the source in one step. An unknown source is a
            // no-op.
            _subscriptions.Remove(source);

            if (_proxies.TryGetValue(source, out var proxies))
            {
                foreach (var proxy in proxies)
                    source.GetType().GetEvent(proxy.Key)?.RemoveEventHandler(source, proxy.Value);
                _proxies.Remove(source);
            }
        }

        /// <summary>
        /// Cleanup dead weak references
        /// </summary>
        public static void Cleanup()
        {
            // The ConditionalWeakTable will automatically clean up when the source objects are GC'd
        }
    }

    /// <summary>
    /// Extension methods for easier weak event subscription
    /// </summary>
    public static class WeakEventExtensions
    {
        /// <summary>
        /// Subscribe to an event using weak reference pattern
        /// </summary>
        public static IDisposable WeakSubscribe<TEventArgs>(this object source, string eventName,
            EventHandler<TEventArgs> handler) where TEventArgs : EventArgs
        {
            WeakEventHelper.Subscribe(source, eventName, handler);
            // The event args type is kept so Dispose can call the generic Unsubscribe through
            // reflection.
            return new WeakEventSubscription(source, eventName, typeof(TEventArgs));
        }
    }

    /// <summary>
    /// Disposable wrapper for weak event subscription
    /// </summary>
    public class WeakEventSubscription : IDisposable
    {
        private readonly object _source;
        private readonly string _eventName;
        private readonly Type _eventArgsType;
        private bool _disposed;

        internal WeakEventSubscription(object source, string eventName, Type eventArgsType)
        {
            _source = source;
            _eventName = eventName;
            _eventArgsType = eventArgsType;
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            try
            {
                // Unsubscribe is generic, so it must be closed over the stored args type before it
                // can be invoked.
                var method = typeof(WeakEventHelper).GetMethod(nameof(WeakEventHelper.Unsubscribe))
                    ?.MakeGenericMethod(_eventArgsType);
                method?.Invoke(null, [_source, _eventName]);
            }
            catch
            {
                // Ignore errors during cleanup
            }
            finally
            {
                // Marked disposed even if the reflection call failed, so repeated Dispose calls
                // never retry.
                _disposed = true;
            }
        }
    }
}
