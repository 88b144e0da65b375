/*
 * Declares a publish and subscribe hub for messages of reference types. Every Subscribe overload
 * returns an IDisposable token. The overloads that take a recipient also allow removal by
 * recipient through Unsubscribe and UnsubscribeAll.
 */
using System;

namespace Velnelor.Desktop.Common.Messaging
{
    public interface IMessageHub
    {
        IDisposable Subscribe<TMessage>(Action<TMessage> handler) where TMessage : class;
        IDisposable Subscribe<TMessage>(Action<TMessage> handler, Func<TMessage, bool> filter) where TMessage : class;
        IDisposable Subscribe<TMessage>(object recipient, Action<TMessage> handler) where TMessage : class;
        IDisposable Subscribe<TMessage>(object recipient, Action<TMessage> handler, Func<TMessage, bool> filter) where TMessage : class;
        void UnsubscribeAll(object recipient);
        void Unsubscribe<TMessage>(object recipient) where TMessage : class;
        void Publish<TMessage>(TMessage message) where TMessage : class;
        /// <summary>
        /// Returns void, so callers get no task to await or observe.
        /// </summary>
        void PublishAsync<TMessage>(TMessage message) where TMessage : class;
    }
}
