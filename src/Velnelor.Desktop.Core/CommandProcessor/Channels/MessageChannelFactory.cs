namespace Velnelor.Desktop.Core.CommandProcessor.Channels
{
    using System;
    using Velnelor.Desktop.Client;
    using Velnelor.Desktop.Common.Configuration;
    using Velnelor.Desktop.Common.Messaging;
    using Velnelor.Desktop.Core.CommandHandlers.Modules;
    using Velnelor.Desktop.Core.UI;
    using Velnelor.Desktop.Core.UI.Presenters;

    /// <summary>
    /// Builds the pipeline once: the authorise channel in front of the dispatcher channel. Both
    /// share the notification view, the hub and the service activator.
    /// </summary>
    public class MessageChannelFactory : IMessageChannelFactory
    {
        private bool _disposed;

        public MessageChannelFactory(
            INotificationView notificationViewDisplayer,
            IMessageHub messageHub,
            IServiceActivator commandHandlerContainer,
            ICredentialsManager credentialsManager,
            ILoginViewPresenter loginPresenter,
            ILoginResponseProcessor loginResponseProcessor,
            IConfiguration configuration)
        {
            DispatcherChannel = new MessageChannelDispatcher(notificationViewDisplayer, messageHub, commandHandlerContainer, configuration);
            AuthoriseChannel = new AuthoriseMessageChannel(notificationViewDisplayer, messageHub, commandHandlerContainer,
                credentialsManager, loginPresenter, DispatcherChannel, loginResponseProcessor);
        }

        public IMessageChannelDispatcher DispatcherChannel { get; private set; }

        public IAuthoriseMessageChannel AuthoriseChannel { get; private set; }

        /// <summary>
        /// The authorise channel stops both queues; disposing a channel twice does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            AuthoriseChannel.Dispose();
            DispatcherChannel.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
