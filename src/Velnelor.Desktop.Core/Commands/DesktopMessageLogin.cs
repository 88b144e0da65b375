/*
 * A Command subclass carrying one text message, fixed by its constructor.
 */
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class DesktopMessageLogin : Command
{
    public DesktopMessageLogin(string message)
    {
        Message = message;
    }

    public string Message { get; private set; }
}
