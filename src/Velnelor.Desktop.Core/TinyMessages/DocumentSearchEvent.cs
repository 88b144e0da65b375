/*
 * Message for a document search, carrying only the parsed action source.
 */
namespace Velnelor.Desktop.Core.TinyMessages
{
    public class DocumentSearchEvent : ActionedFromEventBase
    {
        public DocumentSearchEvent(string actionedFrom) :base (actionedFrom) { }
    }
}
