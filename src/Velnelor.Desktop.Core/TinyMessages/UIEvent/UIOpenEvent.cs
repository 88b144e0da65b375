/*
 * TinyMessenger message carrying a document self link; the longer constructor also sets file size,
 * extension and analytic event type. With the one-argument constructor those keep their defaults:
 * zero size, null extension and the enum's default value.
 */
using Velnelor.Desktop.Common.Model;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages.UIEvent;

public class UIOpenEvent : ITinyMessage
{
    public UIOpenEvent(Uri selfLink)
    {
        SelfLink = selfLink;
    }

    public UIOpenEvent(Uri selfLink, long fileSize, string? fileExtension, AnalyticEventType eventType) : this(selfLink)
    {
        FileSize = fileSize;
        FileExtension = fileExtension;
        EventType = eventType;
    }

    public Uri SelfLink { get; set; }

    public object Sender { get; private set; }
    
    public string? FileExtension { get; set; }
    public AnalyticEventType EventType { get; set; }
    public long FileSize { get; set; }
}
