/*
 * Event data for a navigation: the URL, whether it succeeded, an optional error message and the
 * load time.
 */
using System;

namespace Velnelor.Desktop.Core.Browser;

public class NavigationEventArgs : EventArgs
{
    public string Url { get; set; }
    public bool IsSuccessful { get; set; }
    public string? ErrorMessage { get; set; }
    public TimeSpan LoadTime { get; set; }
}
