/*
 * Plain Exception that carries a description string; unlike the status-code errors here, it holds
 * no HTTP status.
 */
using System;

namespace Velnelor.Desktop.Client.Exceptions
{
    public class VelnelorForbiddenException : Exception
    {
        public VelnelorForbiddenException(string description)
        {
            Description = description;
        }

        public string Description { get; set; }
    }
}
