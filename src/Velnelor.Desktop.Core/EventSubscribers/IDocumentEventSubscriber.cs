namespace Velnelor.Desktop.Core.EventSubscribers
{
    /// <summary>
    /// Marks the subscriber that attaches its handlers when it is constructed; resolving it is
    /// what starts it.
    /// </summary>
    public interface IDocumentEventSubscriber
    {
    }
}
