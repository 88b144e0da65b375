/*
 * Message that a file was opened, carrying its URI plus the parsed action source.
 */
using System;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class FileOpenedEvent : ActionedFromEventBase
    {
        public FileOpenedEvent(Uri documentUri, string actionedFrom) : base(actionedFrom)
        {
            DocumentUri = documentUri;
        }

        public Uri DocumentUri { get; private set; }
    }
}
