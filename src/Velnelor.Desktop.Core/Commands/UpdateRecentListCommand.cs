/*
 * Empty command; it holds only what the Command base provides.
 */
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class UpdateRecentListCommand : Command
{
}
