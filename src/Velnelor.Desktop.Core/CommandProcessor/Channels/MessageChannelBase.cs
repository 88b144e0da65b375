namespace Velnelor.Desktop.Core.CommandProcessor.Channels
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Logging;
    using Velnelor.Desktop.Client;
    using Velnelor.Desktop.Client.Exceptions;
    using Velnelor.Desktop.Common.Logging;
    using Velnelor.Desktop.Common.Messaging;
    using Velnelor.Desktop.Core.Commands;
    using Velnelor.Desktop.Core.TinyMessages;
    using Velnelor.Desktop.Core.UI;

    /// <summary>
    /// A first-in first-out queue of commands emptied by consumer tasks. Each consumer takes the
    /// next command and hands it to ConsumeCommand. A command CanExecuteCommand refuses is set
    /// aside and run, in its original order, as soon as it is allowed; later commands that are
    /// allowed go ahead of it meanwhile.
    /// </summary>
    public abstract class MessageChannelBase : IMessageChannel
    {
        /// <summary>
        /// How often commands set aside are checked again while the queue is otherwise idle.
        /// </summary>
        private const int DeferredRecheckMilliseconds = 200;

        protected readonly ILogger _log;
        protected readonly IMessageHub _messageHub;
        protected int _processingCommands;
        protected int _processedCommands;
        protected readonly object _lockProcessedList = new object();
        protected readonly BlockingCollection<string> _processedList = new BlockingCollection<string>();

        private readonly IServiceActivator _commandHandlerContainer;
        private readonly BlockingCollection<Command> _queue = new BlockingCollection<Command>();
        private readonly List<Command> _deferred = new List<Command>();
        private readonly object _lockDeferred = new object();
        private readonly object _lockTasks = new object();
        private Task[] _tasks = new Task[0];
        private int _compensatedCommands;
        private volatile bool _disposed;

        /// <summary>
        /// The notification view is part of every channel's constructor; the base shows nothing
        /// itself. The activator is used to compensate commands that fail unexpectedly.
        /// </summary>
        protected MessageChannelBase(INotificationView notificationViewDisplayer, IMessageHub messageHub, IServiceActivator commandHandlerContainer, ILogger log)
        {
            _messageHub = messageHub;
            _commandHandlerContainer = commandHandlerContainer;
            _log = log;
        }

        public Command CurrentCommand { get; protected set; }

        public bool IsCurrentlyProcessingEntryCommand
        {
            get { return CurrentCommand is GetEntryPointCommand; }
        }

        public IEnumerable<Task> TasksConsuming
        {
            get
            {
                lock (_lockTasks)
                {
                    return _tasks.ToArray();
                }
            }
        }

        public int ProcessedCount
        {
            get { return Volatile.Read(ref _processedCommands); }
        }

        public int ProcessingCount
        {
            get { return Volatile.Read(ref _processingCommands); }
        }

        public int CompensatedCommands
        {
            get { return Volatile.Read(ref _compensatedCommands); }
        }

        public string ProcessedListDescription
        {
            get
            {
                lock (_lockProcessedList)
                {
                    return string.Join(", ", _processedList.ToArray());
                }
            }
        }

        /// <summary>
        /// Consumers started earlier keep running until their own token is cancelled, so callers
        /// cancel the previous token before starting again.
        /// </summary>
        public void Start(int workerCount, CancellationToken cancellationToken)
        {
            var tasks = new Task[Math.Max(1, workerCount)];
            for (var i = 0; i < tasks.Length; i++)
            {
                tasks[i] = Task.Factory.StartNew(() => ConsumeUntilCancelled(cancellationToken), cancellationToken,
                    TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }

            lock (_lockTasks)
            {
                _tasks = tasks;
            }
        }

        public void Send<T>(T command) where T : Command
        {
            SendInternal(command);
        }

        public int Count()
        {
            lock (_lockDeferred)
            {
                return _deferred.Count + _queue.Count;
            }
        }

        public int Count(Func<Command, bool> predicate)
        {
            return GetAllCommands().Count(predicate);
        }

        /// <summary>
        /// Waiting commands only, in the order they will run: those set aside first, then the
        /// queue. The command being consumed is not included; see CurrentCommand.
        /// </summary>
        public IEnumerable<Command> GetAllCommands()
        {
            lock (_lockDeferred)
            {
                return _deferred.Concat(_queue.ToArray()).ToList();
            }
        }

        public void Clear()
        {
            lock (_lockDeferred)
            {
                _deferred.Clear();
                while (_queue.TryTake(out _))
                {
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract void ConsumeCommand<T>(T command) where T : Command;

        protected virtual bool CanExecuteCommand(Command command)
        {
            return true;
        }

        protected virtual void SendInternal<T>(T command) where T : Command
        {
            try
            {
                _queue.Add(command);
            }
            catch (InvalidOperationException)
            {
                _log.LogInformation("Dropping {0} as the channel is closed", command);
            }
        }

        /// <summary>
        /// Runs the action and turns a failure into the event the application reacts to: retries
        /// used up on the connection or the server, API saturation, an authentication failure.
        /// Anything else is logged and the command compensated as unexpected. Nothing is rethrown.
        /// </summary>
        protected void ExecuteAndTrapExceptions(Action action, Command command)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // The service activator invokes handlers by reflection, which wraps what they throw.
                var failure = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                switch (failure)
                {
                    case RetryThresholdReachedException retryException:
                        _log.LogWarning("Giving up on {0} after retries: {1}", command, retryException.Reason);
                        if (retryException.Reason == RetryFailureReason.ServerProblem)
                        {
                            _messageHub.Publish(new ImpossibleToCompleteCommandBecauseOfServerProblemEvent(this, command));
                        }
                        else
                        {
                            _messageHub.Publish(new ImpossibleToCompleteCommandBecauseOfBrokenConnectionEvent(this, command));
                        }
                        break;
                    case VelnelorApiSaturatedException saturatedException:
                        _log.LogWarning("Api saturated while running {0}, back off {1} secs", command, saturatedException.BackOffDelaySeconds);
                        _messageHub.Publish(new ApiSaturationEvent(this, saturatedException));
                        break;
                    case VelnelorAuthenticationException authenticationException:
                        _log.LogWarning("Authentication failed while running {0}", command);
                        _messageHub.Publish(new AuthenticationExceptionEvent(authenticationException));
                        break;
                    default:
                        VelnelorDesktopLogger.LogException(_log, failure, false);
                        CompensateUnexpectedFailure(command);
                        break;
                }
            }
        }

        /// <summary>
        /// Closes the queue: later sends are dropped and the consumers stop after their current
        /// command.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing || _disposed)
            {
                return;
            }

            _disposed = true;
            _queue.CompleteAdding();
        }

        private void ConsumeUntilCancelled(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested && !_disposed)
            {
                var command = TakeNextExecutable(cancellationToken);
                if (command == null)
                {
                    return;
                }

                try
                {
                    ConsumeCommand(command);
                }
                catch (Exception)
                {
                    // Already logged by the channel; the consumer goes on with the next command.
                    _log.LogWarning("Consumer continues after {0} failed", command);
                }
            }
        }

        /// <summary>
        /// Null when the token is cancelled or the channel is closed.
        /// </summary>
        private Command TakeNextExecutable(CancellationToken cancellationToken)
        {
            while (!_disposed)
            {
                bool hasDeferred;
                lock (_lockDeferred)
                {
                    var deferredCommand = _deferred.FirstOrDefault(CanExecuteCommand);
                    if (deferredCommand != null)
                    {
                        _deferred.Remove(deferredCommand);
                        return deferredCommand;
                    }

                    hasDeferred = _deferred.Count > 0;
                }

                Command command;
                try
                {
                    if (!_queue.TryTake(out command, hasDeferred ? DeferredRecheckMilliseconds : Timeout.Infinite, cancellationToken))
                    {
                        if (_queue.IsCompleted)
                        {
                            return null;
                        }

                        continue;
                    }
                }
                catch (OperationCanceledException)
                {
                    return null;
                }

                if (CanExecuteCommand(command))
                {
                    return command;
                }

                lock (_lockDeferred)
                {
                    _deferred.Add(command);
                }
            }

            return null;
        }

        private void CompensateUnexpectedFailure(Command command)
        {
            try
            {
                _commandHandlerContainer.GetServiceAndCompensate(command, CommandFailureReason.UnexpectedException);
                Interlocked.Increment(ref _compensatedCommands);
            }
            catch (Exception ex)
            {
                _log.LogWarning("Compensation of {0} failed", command);
                VelnelorDesktopLogger.LogException(_log, ex, false);
            }
        }
    }
}
