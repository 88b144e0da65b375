/*
 * Locks a document through the document module, then publishes a DocumentLockedEvent. The event
 * carries the document link and the ActionedFrom value taken from the command's bag. Retry
 * behaviour comes from RetryableHandler.
 */
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.TinyMessages;

namespace Velnelor.Desktop.Core.CommandHandlers
{
    public class DocumentLockCommandHandler: RetryableHandler<DocumentLockCommand>
    {
        private readonly IMessageHub _tinyMessengerHub;
        private readonly IDocumentModule _documentModule;

        public DocumentLockCommandHandler(IVelnelorDesktopLogger velnelorDesktopLogger, IConfiguration configuration, IMessageHub tinyMessengerHub, IDocumentModule documentModule) : base(velnelorDesktopLogger, configuration)
        {
            _tinyMessengerHub = tinyMessengerHub;
            _documentModule = documentModule;
        }

        protected override void OnExecute(DocumentLockCommand command)
        {
            _documentModule.LockDocument(command.DocumentSelfLink);
            // Published only after LockDocument returns, so a lock that throws produces no event.
            _tinyMessengerHub.Publish(new DocumentLockedEvent(command.DocumentSelfLink, command.Bag.Get(BagPropertyName.ActionedFrom)));
        }
    }
}
