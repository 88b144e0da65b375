/*
 * Runs each consumed command by resolving and executing its handler through the service activator,
 * counting commands in progress and done, and keeping a bounded list of recent handler names. The
 * command is published as CurrentCommand while it runs and cleared afterwards.
 */
namespace Velnelor.Desktop.Core.CommandProcessor.Channels
{
    using System;
    using System.Threading;
    using Velnelor.Desktop.Common.Messaging;
    using Microsoft.Extensions.Logging;
    using Velnelor.Desktop.Common.Logging;
    using Velnelor.Desktop.Core.Commands;
    using Velnelor.Desktop.Core.UI;
    
    public class ConsumerMessageChannel : MessageChannelBase
    {
        /// <summary>
        /// Kept as well as being passed to the base, because ConsumeCommand calls
        /// GetServiceAndExecute on it directly.
        /// </summary>
        private readonly IServiceActivator _commandHandlerContainer;
        public ConsumerMessageChannel(
            INotificationView notificationViewDisplayer, IMessageHub messageHub, IServiceActivator commandHandlerContainer)
            : base(notificationViewDisplayer, messageHub, commandHandlerContainer, VelnelorDesktopLogger.GetALog<ConsumerMessageChannel>())
        {
            _commandHandlerContainer = commandHandlerContainer;
        }

        protected override void ConsumeCommand<T>(T command)
        {
            CurrentCommand = command;
            try
            {
                // Starts empty and takes the name returned by GetServiceAndExecute only if the
                // handler call completes.
                var handlerRun = string.Empty;
                // Interlocked keeps the shared counters consistent when several consumers run at
                // once.
                Interlocked.Increment(ref _processingCommands);
                ExecuteAndTrapExceptions(() =>
                                         {
                                             handlerRun = _commandHandlerContainer.GetServiceAndExecute(command);
                                         },
                                         command);
                Interlocked.Decrement(ref _processingCommands);
                Interlocked.Increment(ref _processedCommands);
                lock (_lockProcessedList)
                {
                    // Removing one entry before adding once the count passes 99 keeps the list at
                    // no more than 100 entries.
                    if (_processedList.Count > 99)
                    {
                        _processedList.Take();
                    }
                    _processedList.Add(handlerRun);
                }

                CurrentCommand = null;
            }
            catch (Exception ex)
            {
                // Logged here and then rethrown unchanged, so the caller still sees the exception.
                VelnelorDesktopLogger.LogException(_log, ex, false);
                throw;
            }
        }
    }
}
