/*
 * Bus message whose content is the new ApplicationState.
 */
using Velnelor.Desktop.Core.UI;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class ApplicationStateChangeEvent : GenericTinyMessage<ApplicationState>
    {
        public ApplicationStateChangeEvent(object sender, ApplicationState content) : base(sender, content)
        {
        }

        /// <summary>
        /// Not set by the constructor, so it is false unless assigned afterwards.
        /// </summary>
        public bool Reconnecting { get; set; }
    }
}
