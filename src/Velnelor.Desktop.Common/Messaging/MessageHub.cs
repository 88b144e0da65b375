/*
 * Subscriptions live in one list guarded by a lock, and the returned token removes its own
 * subscription when disposed. Subscribe wraps the typed handler and filter in delegates that take
 * object. Publish copies the matching subscriptions under the lock and calls them outside it.
 * Handlers can therefore subscribe or unsubscribe without deadlock, and those changes do not
 * affect the delivery already under way. PublishAsync runs the same delivery on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common.Logging;

namespace Velnelor.Desktop.Common.Messaging
{
    /// <summary>
    /// In-process publish/subscribe. A message reaches every subscription whose message type it
    /// is assignable to and whose filter accepts it; a failing handler is logged and does not stop
    /// the others.
    /// </summary>
    public class MessageHub : IMessageHub
    {
        private readonly ILogger _log = VelnelorDesktopLogger.GetALog<MessageHub>();
        /// <summary>
        /// Guards _subscriptions, because List is not thread-safe and several threads may subscribe
        /// or publish at once.
        /// </summary>
        private readonly object _lock = new object();
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public IDisposable Subscribe<TMessage>(Action<TMessage> handler) where TMessage : class
            => Subscribe(null, handler, null);

        public IDisposable Subscribe<TMessage>(Action<TMessage> handler, Func<TMessage, bool> filter) where TMessage : class
            => Subscribe(null, handler, filter);

        public IDisposable Subscribe<TMessage>(object recipient, Action<TMessage> handler) where TMessage : class
            => Subscribe(recipient, handler, null);

        public IDisposable Subscribe<TMessage>(object recipient, Action<TMessage> handler, Func<TMessage, bool> filter) where TMessage : class
        {
            ArgumentNullException.ThrowIfNull(handler);
            // The casts hold because Publish only passes messages for which IsInstanceOfType
            // succeeds against MessageType; a null filter accepts every message.
            var subscription = new Subscription(this, typeof(TMessage), recipient,
                m => handler((TMessage)m), m => filter == null || filter((TMessage)m));
            lock (_lock)
            {
                _subscriptions.Add(subscription);
            }

            // The subscription itself is the token; disposing it twice does no harm, because
            // List.Remove of an absent item just returns false.
            return subscription;
        }

        public void UnsubscribeAll(object recipient)
        {
            lock (_lock)
            {
                // A null recipient never matches, so subscriptions made without a recipient
                // survive UnsubscribeAll and leave only by disposal.
                _subscriptions.RemoveAll(s => s.Recipient != null && ReferenceEquals(s.Recipient, recipient));
            }
        }

        public void Unsubscribe<TMessage>(object recipient) where TMessage : class
        {
            lock (_lock)
            {
                // Matches the exact type: Unsubscribe<Base> does not remove a subscription made
                // for a type derived from Base.
                _subscriptions.RemoveAll(s => s.MessageType == typeof(TMessage) && s.Recipient != null && ReferenceEquals(s.Recipient, recipient));
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : class
        {
            ArgumentNullException.ThrowIfNull(message);
            List<Subscription> targets;
            lock (_lock)
            {
                // A subscription for a base type or interface also receives derived messages, so
                // Subscribe<object> gets every message; handlers run in the order they subscribed.
                targets = _subscriptions.Where(s => s.MessageType.IsInstanceOfType(message)).ToList();
            }

            foreach (var subscription in targets)
            {
                try
                {
                    if (subscription.Filter(message))
                    {
                        subscription.Handler(message);
                    }
                }
                catch (Exception ex)
                {
                    // The catch covers the filter as well as the handler and logs the message's
                    // runtime type name.
                    _log.LogError(ex, "A handler of {MessageType} failed", message.GetType().Name);
                }
            }
        }

        public void PublishAsync<TMessage>(TMessage message) where TMessage : class
        {
            // Fire and forget: the Task is not returned, so the caller cannot wait for delivery,
            // and a null message fails inside the task rather than at the caller.
            Task.Run(() => Publish(message));
        }

        private void Remove(Subscription subscription)
        {
            lock (_lock)
            {
                _subscriptions.Remove(subscription);
            }
        }

        /// <summary>
        /// Compared by reference, so Remove takes out exactly this subscription even if the same
        /// handler was subscribed twice.
        /// </summary>
        private sealed class Subscription : IDisposable
        {
            private readonly MessageHub _hub;

            public Subscription(MessageHub hub, Type messageType, object recipient, Action<object> handler, Func<object, bool> filter)
            {
                _hub = hub;
                MessageType = messageType;
                Recipient = recipient;
                Handler = handler;
                Filter = filter;
            }

            public Type MessageType { get; }
            public object Recipient { get; }
            public Action<object> Handler { get; }
            public Func<object, bool> Filter { get; }

            public void Dispose() => _hub.Remove(this);
        }
    }
}
