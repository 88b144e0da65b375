namespace Velnelor.Desktop.Core.CommandProcessor.Channels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Logging;
    using Velnelor.Desktop.Common.Configuration;
    using Velnelor.Desktop.Common.Logging;
    using Velnelor.Desktop.Common.Messaging;
    using Velnelor.Desktop.Core.Commands;
    using Velnelor.Desktop.Core.TinyMessages;
    using Velnelor.Desktop.Core.UI;

    /// <summary>
    /// Second stage of the pipeline: takes authorised commands and passes each to the consumer
    /// channel for its kind, so downloads for opening, other downloads, uploads and everything else
    /// run side by side with the consumer counts from the configuration. Partial refreshes of the
    /// recent list, which push can request many times in a row, go through a buffered channel.
    /// </summary>
    public class MessageChannelDispatcher : IMessageChannelDispatcher
    {
        private static readonly TimeSpan RecentListUpdateInterval = TimeSpan.FromSeconds(5);

        private readonly ILogger _log;
        private readonly IMessageHub _messageHub;
        private readonly IServiceActivator _commandHandlerContainer;
        private readonly IConfiguration _configuration;
        private readonly MessageChannelBase _downloadAndOpenChannel;
        private readonly MessageChannelBase _downloadOtherChannel;
        private readonly MessageChannelBase _uploadChannel;
        private readonly MessageChannelBase _metaDataChannel;
        private readonly MessageChannelBase _recentListUpdateChannel;
        /// <summary>
        /// In this order the channels report their current and waiting commands.
        /// </summary>
        private readonly MessageChannelBase[] _channels;
        /// <summary>
        /// Channels whose waiting commands are file transfers shown as traffic.
        /// </summary>
        private readonly MessageChannelBase[] _trafficChannels;
        private int _compensatedCommands;
        private bool _disposed;

        public MessageChannelDispatcher(INotificationView notificationViewDisplayer, IMessageHub messageHub,
            IServiceActivator commandHandlerContainer, IConfiguration configuration)
        {
            _log = VelnelorDesktopLogger.GetALog<MessageChannelDispatcher>();
            _messageHub = messageHub;
            _commandHandlerContainer = commandHandlerContainer;
            _configuration = configuration;
            _downloadAndOpenChannel = new ConsumerMessageChannel(notificationViewDisplayer, messageHub, commandHandlerContainer);
            _downloadOtherChannel = new ConsumerMessageChannel(notificationViewDisplayer, messageHub, commandHandlerContainer);
            _uploadChannel = new ConsumerMessageChannel(notificationViewDisplayer, messageHub, commandHandlerContainer);
            _metaDataChannel = new ConsumerMessageChannel(notificationViewDisplayer, messageHub, commandHandlerContainer);
            _recentListUpdateChannel = new BufferedIntervalMessageChannel<UpdateRecentListCommand>(RecentListUpdateInterval,
                notificationViewDisplayer, messageHub, commandHandlerContainer);
            _channels = new[] { _uploadChannel, _metaDataChannel, _downloadOtherChannel, _downloadAndOpenChannel, _recentListUpdateChannel };
            _trafficChannels = new[] { _uploadChannel, _downloadOtherChannel, _downloadAndOpenChannel };
        }

        /// <summary>
        /// The first channel that is running a command gives it.
        /// </summary>
        public Command CurrentCommand
        {
            get { return _channels.Select(c => c.CurrentCommand).FirstOrDefault(c => c != null); }
        }

        public bool IsCurrentlyProcessingEntryCommand
        {
            get { return _channels.Any(c => c.IsCurrentlyProcessingEntryCommand); }
        }

        public IEnumerable<Task> TasksConsuming
        {
            get { return _channels.SelectMany(c => c.TasksConsuming).ToArray(); }
        }

        public int ProcessedCount
        {
            get { return _channels.Sum(c => c.ProcessedCount); }
        }

        public int CompensatedCommands
        {
            get { return Volatile.Read(ref _compensatedCommands) + _channels.Sum(c => c.CompensatedCommands); }
        }

        public string ProcessedListDescription
        {
            get
            {
                return string.Join(", ", _channels.Select(c => c.ProcessedListDescription).Where(d => d.Length > 0));
            }
        }

        public int ProcessingCount
        {
            get { return _channels.Sum(c => c.ProcessingCount); }
        }

        /// <summary>
        /// workerCount applies to the buffered channel; the other channels take their consumer
        /// counts from the configuration.
        /// </summary>
        public void Start(int workerCount, CancellationToken cancellationToken)
        {
            _downloadAndOpenChannel.Start(_configuration.ConsumerCountDownloadAndOpen, cancellationToken);
            _downloadOtherChannel.Start(_configuration.ConsumerCountDownloadOther, cancellationToken);
            _uploadChannel.Start(_configuration.ConsumerCountUpload, cancellationToken);
            _metaDataChannel.Start(_configuration.ConsumerCountMetaData, cancellationToken);
            _recentListUpdateChannel.Start(workerCount, cancellationToken);
        }

        public void Send<T>(T command) where T : Command
        {
            var channel = ChannelFor(command);
            channel.Send(command);
            if (_trafficChannels.Contains(channel))
            {
                _messageHub.PublishAsync(new TrafficQueueChangedEvent());
            }
        }

        /// <summary>
        /// Runs the handler's compensation at once. recoveringFromConnectionProblem is true for
        /// commands dropped while the queues are rebuilt after a reconnection; it is only logged.
        /// A failing compensation is logged and not rethrown.
        /// </summary>
        public void Compensate<T>(T command, CommandFailureReason failureReason, bool recoveringFromConnectionProblem) where T : Command
        {
            _log.LogInformation("Compensating {0} reason:{1} recoveringFromConnectionProblem:{2}", command, failureReason, recoveringFromConnectionProblem);
            try
            {
                _commandHandlerContainer.GetServiceAndCompensate(command, failureReason);
                Interlocked.Increment(ref _compensatedCommands);
            }
            catch (Exception ex)
            {
                _log.LogWarning("Compensation of {0} failed", command);
                VelnelorDesktopLogger.LogException(_log, ex, false);
            }
        }

        /// <summary>
        /// File transfers waiting to start; running ones are counted by the traffic counter.
        /// </summary>
        public int GetTrafficCommandCount()
        {
            return _trafficChannels.Sum(c => c.Count());
        }

        public int Count()
        {
            return _channels.Sum(c => c.Count());
        }

        public int Count(Func<Command, bool> predicate)
        {
            return _channels.Sum(c => c.Count(predicate));
        }

        public IEnumerable<Command> GetAllCommands()
        {
            return _channels.SelectMany(c => c.GetAllCommands()).ToList();
        }

        public void Clear()
        {
            foreach (var channel in _channels)
            {
                channel.Clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing || _disposed)
            {
                return;
            }

            _disposed = true;
            foreach (var channel in _channels)
            {
                channel.Dispose();
            }
        }

        private MessageChannelBase ChannelFor(Command command)
        {
            switch (command)
            {
                case OpenDocumentCommand:
                    return _downloadAndOpenChannel;
                case OfflineDocumentCommand:
                case RefreshOfflineDocumentCommand:
                    return _downloadOtherChannel;
                case UploadVersionCommand:
                case UploadNewVersionCommand:
                case CreateDocumentCommand:
                    return _uploadChannel;
                case UpdateRecentListCommand:
                    return _recentListUpdateChannel;
                default:
                    return _metaDataChannel;
            }
        }
    }
}
