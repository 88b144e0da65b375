/*
 * Holds a forbidden error's code, description and error URI, with the URI typed as Uri.
 */
using System;

namespace Velnelor.Desktop.Client.ResponseModel
{
    public class VelnelorForbiddenExceptionResponse
    {
        public string Error_Description { get; set; }
        public string Error { get; set; }
        public Uri Error_Uri { get; set; }
    }
}
