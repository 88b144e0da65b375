/*
 * Runs a command through OnExecute with retries for transient failures and fixed outcomes for the
 * rest. Connection and server failures are counted, each followed by OnBeforeRetry and a growing
 * sleep, until the count reaches Retry_MaxTimes, when a RetryThresholdReachedException with the
 * matching reason is thrown. Permission, conflict and deleted failures call their hook and
 * OnCompensation and then stop, as do unexpected exceptions. Saturation is compensated and
 * rethrown, while authentication and threshold exceptions pass straight through. Subclasses supply
 * the behaviour by overriding the virtual hooks.
 */
namespace Velnelor.Desktop.Core.CommandProcessor
{
    using System;
    using System.Threading;

    using Velnelor.Desktop.Client;
    using Velnelor.Desktop.Client.Exceptions;
    using Common.Configuration;
    using Common.Logging;
    using Microsoft.Extensions.Logging;

    public abstract class RetryableHandler<T> : ICommandHandler<T>
    {
        protected readonly ILogger RetryableLog;
        private readonly int _retryMaxTimes;
        private readonly int _retryIntervalInSeconds;
        /// <summary>
        /// One counter per instance; Execute resets it on every call, so running two commands at
        /// once on one instance would mix their counts.
        /// </summary>
        private int _failureCount;

        protected RetryableHandler(IVelnelorDesktopLogger logger, IConfiguration configuration)
        {
            RetryableLog = logger.GetLog<RetryableHandler<T>>();
            _retryMaxTimes = configuration.Retry_MaxTimes;
            _retryIntervalInSeconds = configuration.Retry_BaseIntervalInSeconds;
        }

        /// <summary>
        /// False on the first attempt and true after any transient failure, so OnExecute can tell a
        /// retry apart from the first run.
        /// </summary>
        protected bool IsRetry
        {
            get
            {
                return _failureCount > 0;
            }
        }

        /// <summary>
        /// With Retry_MaxTimes set to 3, the first two transient failures each sleep and retry, and
        /// the third throws. With it set to 0 or less, one transient failure sleeps once and the
        /// loop ends without throwing.
        /// </summary>
        public void Execute(T command)
        {
            _failureCount = 0;
        
            do
            {
                try
                {
                    OnExecute(command);
                    break;
                }
                catch (TransientConnectionIssueException ex)
                {
                    VelnelorDesktopLogger.LogException(RetryableLog, ex, true);
                    _failureCount++;
                    // Runs on every transient failure, including the last one, just before the
                    // threshold exception is thrown.
                    IfRetryRunEvents(command);
                    if (_failureCount == _retryMaxTimes)
                    {
                        throw new RetryThresholdReachedException(RetryFailureReason.ConnectivityIssue);
                    }
                    // Attempt and failure count move in step, so the sleep grows with each
                    // failure.
                    SleepBeforeRetrying(_failureCount);
                }
                catch (TransientServerIssueException ex)
                {
                    VelnelorDesktopLogger.LogException(RetryableLog, ex, true);
                    _failureCount++;
                    IfRetryRunEvents(command);
                    if (_failureCount == _retryMaxTimes)
                    {
                        throw new RetryThresholdReachedException(RetryFailureReason.ServerProblem);
                    }
                    SleepBeforeRetrying(_failureCount);
                }
                catch (VelnelorPermissionException ex)
                {
                    VelnelorDesktopLogger.LogException(RetryableLog, ex, true);
                    OnVelnelorPermissionException(command);
                    OnCompensation(command, CommandFailureReason.Permissions);
                    break;
                }
                catch (VelnelorConflictException ex)
                {
                    VelnelorDesktopLogger.LogException(RetryableLog, ex, true);
                    OnVelnelorConflictException(command);
                    OnCompensation(command, CommandFailureReason.Conflict);
                    break;
                }
                catch (VelnelorDeletedException ex)
                {
                    VelnelorDesktopLogger.LogException(RetryableLog, ex, true);
                    OnVelnelorDeletedException(command);
                    OnCompensation(command, CommandFailureReason.Deleted);
                    break;
                }
                catch (VelnelorApiSaturatedException ex)
                {
                    VelnelorDesktopLogger.LogException(RetryableLog, ex, true);
                    // Compensated with the UnexpectedException reason and then rethrown, so the
                    // caller sees the saturation.
                    OnCompensation(command, CommandFailureReason.UnexpectedException);
                    throw;
                }
                catch (RetryThresholdReachedException)
                {
                    // These two rethrows sit ahead of the general catch, so a threshold or
                    // authentication exception thrown from OnExecute reaches the caller without
                    // being compensated.
                    throw;
                }
                catch (VelnelorAuthenticationException)
                {
                    throw;
                }
                catch (System.Exception ex)
                {
                
                    // Passes false where the other handlers pass true, so unexpected exceptions
                    // are logged differently from the expected ones.
                    VelnelorDesktopLogger.LogException(RetryableLog, ex, false);
                    OnException(command);
                    OnCompensation(command, CommandFailureReason.UnexpectedException);
                    break;
                }
            } while (_failureCount < _retryMaxTimes);
        }

        /// <summary>
        /// Lets callers such as ServiceActivator compensate without executing, going straight to
        /// the same hook that failures use.
        /// </summary>
        public void Compensate(T command, CommandFailureReason failureReason)
        {
            OnCompensation(command, failureReason);
        }

        protected virtual void OnExecute(T command)
        {
        }

        protected virtual void OnVelnelorPermissionException(T command)
        {
        }

        protected virtual void OnVelnelorConflictException(T command)
        {
        }

        protected virtual void OnVelnelorDeletedException(T command)
        {
        }

        protected virtual void OnException(T command)
        {
        }

        /// <summary>
        /// Called with the failure reason on permission, conflict, deleted, saturation and
        /// unexpected failures, and by Compensate.
        /// </summary>
        protected virtual void OnCompensation(T command, CommandFailureReason failureReason)
        {
        }

        protected virtual void OnBeforeRetry(T command)
        {
            //No implementation needed
        }

        private static int CalculateRetryInterval(int retryIntervalBaseInSeconds, int failureCount)
        {
            // Base plus base × failures × 2, in seconds, converted to milliseconds; with base 2,
            // the first failure waits (2 + 4) × 1000 = 6000 ms and the second (2 + 8) × 1000 =
            // 10000 ms.
            return Convert.ToInt32((retryIntervalBaseInSeconds + (retryIntervalBaseInSeconds*failureCount*2))*1000);
        }

        /// <summary>
        /// An exception from the hook is logged and swallowed, so it cannot break the retry loop.
        /// </summary>
        private void IfRetryRunEvents(T command)
        {
            try
            {
                OnBeforeRetry(command);
            }
            catch (Exception ex)
            {
                RetryableLog.LogWarning("Exception in BeforeRetry, skipping");
                VelnelorDesktopLogger.LogException(RetryableLog, ex, false);
            }
        }

        /// <summary>
        /// Blocks the calling thread for the whole interval.
        /// </summary>
        private void SleepBeforeRetrying(int failureCount)
        {
            var retryInterval = CalculateRetryInterval(_retryIntervalInSeconds, failureCount);
            RetryableLog.LogWarning(string.Format("Waiting for {0}ms before retrying", retryInterval));
            Thread.Sleep(retryInterval);
        }
    }
}
