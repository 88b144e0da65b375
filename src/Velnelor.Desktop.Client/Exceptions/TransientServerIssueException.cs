/*
 * Another Exception type that adds nothing of its own, so catch clauses can tell it apart from
 * other failures.
 */
using System;

namespace Velnelor.Desktop.Client.Exceptions
{
    public class TransientServerIssueException : Exception
    {
        public TransientServerIssueException(string message) : base(message)
        {
        }

        /// <summary>
        /// The wrapped exception stays reachable through InnerException.
        /// </summary>
        public TransientServerIssueException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
