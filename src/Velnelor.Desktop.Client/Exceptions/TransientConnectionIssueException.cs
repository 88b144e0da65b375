/*
 * Adds no members beyond Exception, so its only purpose is a separate type that catch clauses can
 * match by name.
 */
using System;

namespace Velnelor.Desktop.Client.Exceptions
{
    public class TransientConnectionIssueException : Exception
    {
        public TransientConnectionIssueException(string message) : base(message)
        {
        }

        /// <summary>
        /// Passing the cause through keeps it in InnerException, with its own stack trace.
        /// </summary>
        public TransientConnectionIssueException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
