/*
 * Cause stored in RetryThresholdReachedException: a connectivity issue or a server problem.
 */
namespace Velnelor.Desktop.Client
{
    public enum RetryFailureReason
    {
        ConnectivityIssue,
        ServerProblem
    }
}
