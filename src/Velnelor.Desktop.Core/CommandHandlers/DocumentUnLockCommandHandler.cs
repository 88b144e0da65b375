/*
 * Unlocks a document through the document module, then publishes a DocumentUnLockedEvent. The
 * event carries the document link and the ActionedFrom value taken from the command's bag.
 */
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.TinyMessages;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers
{
    public class DocumentUnLockCommandHandler: RetryableHandler<DocumentUnLockCommand>
    {
        private readonly IMessageHub _tinyMessengerHub;
        private readonly IDocumentModule _documentModule;
        private readonly ILogger _log;


        public DocumentUnLockCommandHandler(IVelnelorDesktopLogger velnelorDesktopLogger, IConfiguration configuration, IMessageHub tinyMessengerHub, IDocumentModule documentModuleModule) : base(velnelorDesktopLogger, configuration)
        {
            _log = velnelorDesktopLogger.GetLog<DocumentUnLockCommandHandler>();
            _tinyMessengerHub = tinyMessengerHub;
            _documentModule = documentModuleModule;
        }

        protected override void OnExecute(DocumentUnLockCommand command)
        {
            _documentModule.UnLockDocument(command.DocumentSelfLink);
            // Published only after UnLockDocument returns. If unlocking throws, no event goes out
            // and failure handling is left to RetryableHandler.
            _tinyMessengerHub.Publish(new DocumentUnLockedEvent(command.DocumentSelfLink, command.Bag.Get(BagPropertyName.ActionedFrom)));
        }
    }
}
