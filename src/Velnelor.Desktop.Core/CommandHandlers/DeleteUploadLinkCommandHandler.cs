/*
 * Deletes a server upload through the API facade, with retry handling from RetryableHandler; the
 * document link serves only as log context.
 */
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.UI.ClickActions;
using Velnelor.Desktop.Core.UI;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers
{
    public class DeleteUploadLinkCommandHandler : RetryableHandler<DeleteUploadLinkCommand>
    {
        private readonly IVelnelorApiFacade _velnelorApiFacade;
        private readonly ILogger _log;

        public DeleteUploadLinkCommandHandler(IVelnelorDesktopLogger logger, IConfiguration configuration,            
            IVelnelorApiFacade velnelorApiFacade
            ) : base(logger, configuration)
        {
            _velnelorApiFacade = velnelorApiFacade;
            _log = logger.GetLog<DeleteUploadLinkCommandHandler>();
        }

        protected override void OnExecute(DeleteUploadLinkCommand command)
        {            
            // UploadLink is dereferenced here for the log text, so a null link throws before the
            // delete is attempted. SelfLink appears only in log messages.
            _log.LogDebug($"Attempt to delete upload at {command.UploadLink.AbsoluteUri} for document {command.SelfLink}");

            _velnelorApiFacade.DeleteUpload(command.UploadLink);

            // Logged only after DeleteUpload returns without throwing.
            _log.LogInformation($"Deleted upload at {command.UploadLink.AbsoluteUri} for document {command.SelfLink}");
        }
    }
}
