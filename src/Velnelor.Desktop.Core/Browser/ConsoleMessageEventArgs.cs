/*
 * Event data for a browser console message: its level, text, optional source and line number.
 */
using System;

namespace Velnelor.Desktop.Core.Browser;

public class ConsoleMessageEventArgs : EventArgs
{
    public string Level { get; set; }
    public string Message { get; set; }
    public string? Source { get; set; }
    public int Line { get; set; }
}
