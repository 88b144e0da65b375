/*
 * Command carrying a self link as a plain string rather than a Uri, fixed at construction.
 */
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class OpenDocumentFromWebCommand : Command
{
    public OpenDocumentFromWebCommand(string selfLink)
    {
        SelfLink = selfLink;
    }

    public string SelfLink { get; private set; }
}
