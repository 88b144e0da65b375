/*
 * Disposable holder that exposes the dispatcher channel and the authorise channel.
 */
using System;

namespace Velnelor.Desktop.Core.CommandProcessor.Channels;

public interface IMessageChannelFactory : IDisposable
{
    IMessageChannelDispatcher DispatcherChannel { get; }
    IAuthoriseMessageChannel AuthoriseChannel { get; }
}
