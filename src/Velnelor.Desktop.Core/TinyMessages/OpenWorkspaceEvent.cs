/*
 * Message for opening a workspace, carrying only the parsed action source.
 */
namespace Velnelor.Desktop.Core.TinyMessages
{
    public class OpenWorkspaceEvent : ActionedFromEventBase
    {
        public OpenWorkspaceEvent(string actionedFrom) : base(actionedFrom)
        {
        }
    }
}
