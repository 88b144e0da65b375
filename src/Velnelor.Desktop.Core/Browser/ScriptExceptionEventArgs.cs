/*
 * Event data pairing a script with the exception it raised and an optional error message.
 */
using System;

namespace Velnelor.Desktop.Core.Browser;

public class ScriptExceptionEventArgs : EventArgs
{
    public string Script { get; set; }
    public Exception Exception { get; set; }
    public string? ErrorMessage { get; set; }
}
