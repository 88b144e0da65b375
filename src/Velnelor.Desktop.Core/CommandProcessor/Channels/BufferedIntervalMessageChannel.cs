/*
 * Throttles sends so that at most one command goes through per interval, with only the latest of
 * any extras kept. The first command goes out at once and starts a one-shot timer. Commands
 * arriving before the timer fires overwrite a single buffered send, and when the timer fires it
 * sends that buffered command, if any, and discards the timer. For example, with a 2 s interval
 * and commands A at 0 s, B at 0.5 s and C at 1 s, A goes at 0 s, C at 2 s, and B is never sent.
 */
namespace Velnelor.Desktop.Core.CommandProcessor.Channels
{
    using System;
    using System.Threading;

    using Velnelor.Desktop.Core.Commands;
    using Velnelor.Desktop.Core.TinyMessages;
    using Velnelor.Desktop.Core.UI;
    using Velnelor.Desktop.Common;
    using Velnelor.Desktop.Common.Messaging;

    public class BufferedIntervalMessageChannel<TCommand> : ConsumerMessageChannel
        where TCommand : Command
    {
        /// <summary>
        /// Non-null only while an interval is running; all reads and writes of it and of
        /// _commandBuffer happen under _lockObj.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Holds at most one pending send; a newer command replaces the older one.
        /// </summary>
        private Action _commandBuffer;
        private readonly TimeSpan _interval;
        private readonly object _lockObj = new object();

        public BufferedIntervalMessageChannel(TimeSpan interval, INotificationView notificationViewDisplayer, IMessageHub messageHub, IServiceActivator commandHandlerContainer)
            : base(notificationViewDisplayer, messageHub, commandHandlerContainer)
        {
            _interval = interval;
        }

        protected override void SendInternal<T>(T command)
        {
            // Publishes a MisconfiguredApplicationEvent for a mismatched type, but the command is
            // still sent or buffered afterwards.
            if (!typeof(T).IsAssignableFrom(typeof(TCommand)))
            {
                _messageHub.Publish(
                    new MisconfiguredApplicationEvent
                    {
                        Reason =
                            string.Format(
                                "Channel only supports commands of type {0}, not {1}.",
                                typeof(TCommand).Name,
                                typeof(T).Name)
                    });
            }

            lock (_lockObj)
            {
                if (_timer == null)
                {
                    // A period of Timeout.Infinite makes the timer fire once, after the interval
                    // in milliseconds.
                    _timer = new Timer(DelayedSend<T>, null, (long)this._interval.TotalMilliseconds, (long)Timeout.Infinite);
                    base.SendInternal(command);
                }
                else
                {
                    // The lambda captures this command, so only the most recent call's command
                    // survives until DelayedSend.
                    _commandBuffer = () => base.SendInternal(command);
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread. No new timer is started after the buffered send, so the next
        /// command after this goes out at once and opens a new interval.
        /// </summary>
        private void DelayedSend<T>(object a) where T : Command
        {
            lock (_lockObj)
            {
                if (_commandBuffer != null)
                {                    
                    _commandBuffer();
                    _commandBuffer = null;
                }

                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
