/*
 * Runs an action with a timer disabled, so it raises no new ticks meanwhile; any exception is
 * logged and swallowed.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Extensions;

public static class TimerExtensions
{
    public static void DisableAndRunAction(this Timer timer, ILogger log, Action<ILogger> action)
    {
        if (timer != null)
        {
            timer.Enabled = false;
        }

        try
        {
            action(log);
        }
        catch (Exception ex)
        {
            VelnelorDesktopLogger.LogException(log, ex);
        }
        finally
        {
            // Re-enabled in finally, even after an exception; a null timer just runs the action.
            if (timer != null)
            {
                timer.Enabled = true;
            }
        }
    }
}
