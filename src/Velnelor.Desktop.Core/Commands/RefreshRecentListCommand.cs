/*
 * Command whose RefreshExistingItems flag is true unless a caller clears it.
 */
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class RefreshRecentListCommand : Command
{
    public bool RefreshExistingItems { get; set; } = true;
}
