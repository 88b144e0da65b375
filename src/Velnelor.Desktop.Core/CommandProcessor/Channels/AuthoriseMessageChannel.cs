/*
 * Forwards commands to a dispatcher once the user is authenticated, and holds back all command
 * execution while the channel is paused or during a reconnect jitter. A consumed command goes
 * straight to the dispatcher if its type carries AnonymousCommandAttribute or the credentials
 * manager reports authentication. Otherwise the consuming thread opens the sign-in page and blocks
 * until a login callback forwards the command. StartCommandQueues creates one cancellation source
 * whose token both this channel and the dispatcher consume with, so Pause, StopQueues and Dispose
 * stop both together. UnPause hands the rebuild of both queues to a ResumeQueue built with this
 * channel and the dispatcher.
 */
namespace Velnelor.Desktop.Core.CommandProcessor.Channels
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Velnelor.Desktop.Client;
    using Common.Configuration;
    using Common.Logging;
    using Common.Messaging;
    using Velnelor.Desktop.Core.Commands;
    using Velnelor.Desktop.Core.CommandHandlers.Modules;
    using Velnelor.Desktop.Core.TinyMessages;
    using Velnelor.Desktop.Core.UI;
    using Velnelor.Desktop.Core.UI.Presenters;
    using Microsoft.Extensions.Logging;
    using Jitter;
    public class AuthoriseMessageChannel : MessageChannelBase, IAuthoriseMessageChannel
    {
        private readonly ICredentialsManager _credentialsManager;

        private readonly ILoginViewPresenter _loginPresenter;
        private readonly ILoginResponseProcessor _loginResponseProcessor;
        /// <summary>
        /// Not readonly because Dispose disposes and clears it, and Compensate, the counters and
        /// AddToAuthenticationQueue all dereference it, so they need an undisposed channel.
        /// </summary>
        private IMessageChannelDispatcher _messageDispatcher;
        /// <summary>
        /// Built in the constructor with this channel and the dispatcher; UnPause is its only
        /// caller here.
        /// </summary>
        private readonly IResumeQueue _queueResumer;
        private bool _jittering;
        /// <summary>
        /// Each flag has its own lock and each property guards only its own field, so reading
        /// IsPaused and then IsJittering is not one atomic snapshot.
        /// </summary>
        private readonly object _lockerPause = new object();
        private readonly object _lockPauseDuration = new object();
        private readonly object _lockerJitter = new object();
        private long _blockedToAuthenticate; // long is required for Interlocked.Exchange
        private bool _paused;
        /// <summary>
        /// Backs PausedResumeTime; while it holds a value, UnPause leaves the channel paused.
        /// </summary>
        private DateTime? _pausedDurationSeconds;
        /// <summary>
        /// Both fields are replaced on every StartCommandQueues; the token is handed to both
        /// consumers, so cancelling the source stops both.
        /// </summary>
        private CancellationToken _taskInitialCancelToken;
        private CancellationTokenSource _cancelTokens;

        public AuthoriseMessageChannel(
            INotificationView notificationViewDisplayer,
            IMessageHub messageHub,
            IServiceActivator commandHandlerContainer,
            ICredentialsManager credentialsManager,
            ILoginViewPresenter loginPresenter,
            IMessageChannelDispatcher messageDispatcher,
            ILoginResponseProcessor loginResponseProcessor)
            : base(
                notificationViewDisplayer,
                messageHub,
                commandHandlerContainer,
                VelnelorDesktopLogger.GetALog<AuthoriseMessageChannel>())
        {
            _credentialsManager = credentialsManager;
            _loginPresenter = loginPresenter;
            _messageDispatcher = messageDispatcher;
            _loginResponseProcessor = loginResponseProcessor;
            _messageHub.Subscribe<JitterStartedEvent>(OnJitterStarted);
            _messageHub.Subscribe<JitterEndedEvent>(OnJitterEnded);
            _queueResumer = new ResumeQueue(_messageDispatcher, this);
        }

        /// <summary>
        /// Only Pause and UnPause change this flag; CanExecuteCommand checks it before anything
        /// else.
        /// </summary>
        public bool IsPaused
        {
            get
            {
                lock (_lockerPause)
                {
                    return _paused;
                }
            }

            private set
            {
                lock (_lockerPause)
                {
                    _paused = value;
                }
            }
        }

        /// <summary>
        /// Set and cleared only by jitter events of the Reconnect type from the message hub.
        /// </summary>
        public bool IsJittering
        {
            get
            {
                lock (_lockerJitter)
                {
                    return _jittering;
                }
            }

            private set
            {
                lock (_lockerJitter)
                {
                    _jittering = value;
                }
            }
        }

        /// <summary>
        /// Publicly settable; a non-null value makes UnPause return early and keep the channel
        /// paused.
        /// </summary>
        public DateTime? PausedResumeTime
        {
            get
            {
                lock (_lockPauseDuration)
                {
                    return _pausedDurationSeconds;
                }
            }

            set
            {
                lock (_lockPauseDuration)
                {
                    _pausedDurationSeconds = value;
                }
            }
        }

        /// <summary>
        /// True from the moment a consumer starts waiting for sign-in until its login callback
        /// runs; Interlocked.Read gives an atomic 64-bit read to match the Interlocked.Exchange
        /// writes.
        /// </summary>
        public bool IsAuthenticating
        {
            get
            {
                return (Interlocked.Read(ref _blockedToAuthenticate) == 1);
            }
        }

        public void Compensate<T>(T command, CommandFailureReason failureReason, bool recoveringFromConnectionProblem)
            where T : Command
        {
            // Compensation is handled by the dispatcher; ResumeQueue uses this to compensate
            // commands it drops or finds in flight.
            _messageDispatcher.Compensate(command, failureReason, recoveringFromConnectionProblem);
        }

        /// <summary>
        /// ResumeQueue calls this with (false, true). A false fromSignIn leaves FromMacSignIn at
        /// the command's default rather than setting it false, while FromReconnection is always
        /// assigned.
        /// </summary>
        public void SendEntryCommand(bool fromSignIn, bool fromReconnection = false)
        {
            _log.LogDebug("fromSignIn: {0}", fromSignIn);
            
            var command = new GetEntryPointCommand();

            if (fromSignIn)
            {
                command.FromMacSignIn = true;
            }

            command.FromReconnection = fromReconnection;

            // Sent through this channel, so the entry command itself passes the authentication
            // check in ConsumeCommand.
            Send(command);
        }

        /// <summary>
        /// Does nothing when already paused. Otherwise it marks the channel paused and cancels the
        /// shared token source, which stops the consumers of this channel and the dispatcher; if
        /// the queues were never started, only the flag changes.
        /// </summary>
        public void Pause()
        {
            _log.LogInformation("pausing");
            if (IsPaused)
            {
                _log.LogInformation("Would pause but we are paused.");
                return;
            }

            var isAuthenticating = IsPaused;

            if (!isAuthenticating)
            {
                IsPaused = true;
            }

            if (!isAuthenticating)
            {
                // Resuming goes through UnPause and ResumeQueue, which call StartCommandQueues or
                // StopAndRestart and so create a new token source.
                if (_cancelTokens != null)
                {
                    _cancelTokens.Cancel();
                }
            }            
        }

        public void UnPause()
        {
            _log.LogInformation("unpausing");
            if (!IsPaused)
            {
                _log.LogInformation("Would unpause but we are not paused.");
                return;
            }

            if (PausedResumeTime.HasValue)
            {
                _log.LogInformation("Would unpause but we are not paused with a duration to wait...");
                return;
            }
            // Queues are rebuilt before the flag clears, so commands re-sent during the rebuild
            // still meet IsPaused as true in CanExecuteCommand.
            _queueResumer.ResumeAllQueues();
            IsPaused = false;
        }

        /// <summary>
        /// Every call creates a new token source and starts the dispatcher and then this channel on
        /// its token, each with the argument 1.
        /// </summary>
        public void StartCommandQueues()
        {
            _cancelTokens = new CancellationTokenSource();
            _taskInitialCancelToken = _cancelTokens.Token;
            _messageDispatcher.Start(1, _taskInitialCancelToken);
            Start(1, _taskInitialCancelToken);
            _log.LogDebug("STARTED local command consume");
        }

        /// <summary>
        /// Both queues are cleared, so anything queued and not yet taken is discarded; ResumeQueue
        /// takes its copy of the commands before calling this.
        /// </summary>
        public void StopAndRestart()
        {
            StopQueues();
            Clear();
            _messageDispatcher.Clear();
            StartCommandQueues();
        }

        public int GetTrafficCommandCount()
        {
            return _messageDispatcher.GetTrafficCommandCount();
        }

        /// <summary>
        /// Queues are stopped first because StopQueues waits on the dispatcher's consuming tasks;
        /// fields are nulled so a second Dispose skips them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopQueues();
                if (_messageDispatcher != null)
                {
                    _messageDispatcher.Dispose();
                    _messageDispatcher = null;
                }
                if (_cancelTokens != null)
                {
                    _cancelTokens.Dispose();
                    _cancelTokens = null;
                }
            }
        }


        protected override void ConsumeCommand<T>(T command)
        {
            // Published so ResumeQueue can pick up the command this channel is working on when the
            // queues are rebuilt.
            CurrentCommand = command;
            _log.LogDebug("Consuming initial - {0}", command.Id);
            ExecuteAndTrapExceptions(() =>
                                         {
                                             // The attribute lookup passes inherit false, so an
                                             // attribute on a base command class does not make a
                                             // derived command anonymous.
                                             if (command.GetType().IsDefined(typeof(AnonymousCommandAttribute), false) || _credentialsManager.IsAuthenticated())
                                             {
                                                 AddToAuthenticationQueue(command);
                                             }
                                             else
                                             {
                                                 // The flag is raised before the sign-in page opens
                                                 // and stays raised until the login callback clears
                                                 // it.
                                                 SetIsAuthenticating();
                                                 var resetEvent = new ManualResetEvent(false);
                                                 var commandCopy = command;
                                                 // The callback forwards the waiting command, clears
                                                 // the authenticating flag and then releases the
                                                 // blocked consumer thread.
                                                 Action loginCallback = () =>
                                                                        {
                                                                            _log.LogDebug("postback success - {0}", commandCopy.Id);
                                                                            AddToAuthenticationQueue(commandCopy);
                                                                            IsNotAuthenticating();
                                                                            resetEvent.Set();
                                                                        };
                                                 // Registration comes before OpenSignInPage, so the
                                                 // callback already exists when the page is shown.
                                                 _loginResponseProcessor.RegisterCallback(loginCallback, commandCopy);
                                                 _loginPresenter.OpenSignInPage();
                                                 _log.LogDebug("command {0} sleeping as not authenticated", command.Id);
                                                 // Waits with no timeout: this consumer thread stays
                                                 // held until the callback fires, and cancelling the
                                                 // token source does not release it because the event
                                                 // is not tied to the token.
                                                 resetEvent.WaitOne();
                                                _log.LogDebug("command {0} awoke - now authenticated", command.Id);
                                            }

                                            // Cleared once the command is with the dispatcher, so
                                            // ResumeQueue does not pick it up again from this
                                            // channel.
                                            CurrentCommand = null;

                                         },
                                     command);
        }

        /// <summary>
        /// Paused rejects every command; during a reconnect jitter only commands with
        /// CanWorkWhileJittering pass; otherwise every command passes.
        /// </summary>
        protected override bool CanExecuteCommand(Command command)
        {
            if (IsPaused)
            {
                _log.TraceFormat("Cannot execute command {0} as we are paused/offline", command.Id);
                return false;
            }

            if (IsJittering)
            {
                if (!command.CanWorkWhileJittering)
                {
                    _log.TraceFormat("Cannot execute command {0} as we are jittering", command.Id);
                }

                return command.CanWorkWhileJittering;
            }
            
            return true;
        }

        private void SetIsAuthenticating()
        {
            Interlocked.Exchange(ref _blockedToAuthenticate, 1);
        }

        private void IsNotAuthenticating()
        {
            Interlocked.Exchange(ref _blockedToAuthenticate, 0);
        }

        /// <summary>
        /// Returns at once if the queues were never started. Otherwise it cancels and then waits at
        /// most 500 ms for the consuming tasks of both channels; Union drops tasks listed twice.
        /// </summary>
        private void StopQueues()
        {
            if (_cancelTokens != null)
            {
                _cancelTokens.Cancel();
            } else
            {
                return;
            }

            try
            {
                if (_messageDispatcher != null)
                {
                    // The bool result of WaitAll is ignored, so tasks still running after 500 ms
                    // go on running; an AggregateException from faulted or cancelled tasks is
                    // swallowed below.
                    Task.WaitAll(_messageDispatcher.TasksConsuming.ToArray().Union(TasksConsuming).ToArray(), 500);
                }
            }
            catch (AggregateException)
            {
                //not worried              
            }
        }

        private void AddToAuthenticationQueue(Command command)
        {
            _messageDispatcher.Send(command);
        }

        /// <summary>
        /// Only Reconnect jitter is tracked; other jitter types leave IsJittering unchanged.
        /// </summary>
        private void OnJitterStarted(JitterStartedEvent obj)
        {
            if (obj.JitterType == Jitter.JitterDelayTypes.Reconnect)
            {
                IsJittering = true;
            }
        }

        private void OnJitterEnded(JitterEndedEvent obj)
        {
            if (obj.JitterTypes == Jitter.JitterDelayTypes.Reconnect)
            {
                IsJittering = false;
            }
        }
        /// <summary>
        /// These counters all read straight from the dispatcher, so after Dispose has cleared it,
        /// reading them needs a dispatcher that is still set.
        /// </summary>
        public int UnprocessedAuthorisedCommands
        {
            get
            {
                return _messageDispatcher.Count();
            }
        }

        public int ProcessedCommandCount
        {
            get
            {
                return _messageDispatcher.ProcessedCount;
            }
        }

        public int CompensatedCommandCount
        {
            get
            {
                return _messageDispatcher.CompensatedCommands;
            }
        }

        public string ProcessedCommandsDescription
        {
            get
            {
                return _messageDispatcher.ProcessedListDescription;
            }
        }

        public int ProcessingCommandCount
        {
            get
            {
                return _messageDispatcher.ProcessingCount;
            }
        }
    }
}
