/*
 * Exception carrying a RetryFailureReason, either connectivity or server problem, set in the
 * constructor and read back through Reason.
 */
namespace Velnelor.Desktop.Client.Exceptions
{
    using System;

    public class RetryThresholdReachedException : Exception
    {
        public RetryThresholdReachedException(RetryFailureReason reason)
        {
            Reason = reason;
        }

        public RetryFailureReason Reason { get; private set; }
    }
}
