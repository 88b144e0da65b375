/*
 * Command carrying a file path string that stays publicly settable after construction.
 */
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class ShowVelnelorBrowserCommand : Command
{
    public ShowVelnelorBrowserCommand(string filePath)
    {
        FilePath = filePath;
    }

    public string FilePath { get; set; }
}
