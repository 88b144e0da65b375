/*
 * Reports whether debugging is on: the constructor calls a [Conditional("DEBUG")] method, so
 * IsDebugEnabled is true only in builds that define DEBUG.
 */
using System.Diagnostics;

namespace Velnelor.Desktop.Core.LoggingAndIoC;

public class DebugProvider : IDebugProvider
{
    private bool _debugEnabled;

    public DebugProvider()
    {
        ConditionalCheck();
    }

    public bool IsDebugEnabled => _debugEnabled;

    [Conditional("DEBUG")]
    private void ConditionalCheck()
    {
        _debugEnabled = true;
    }
}
