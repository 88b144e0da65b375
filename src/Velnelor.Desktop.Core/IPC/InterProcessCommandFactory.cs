/*
 * Turns a JSON message from another process into the application's own commands. The message goes
 * to FromJson with options holding an InterProcessMessageConverter. The converter picks the
 * concrete IPC command type, and Create maps that type to a list of Commands to run in order.
 */
using System.Collections.Generic;
using System.IO;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.IPC.Commands;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.IPC
{
    public class InterProcessCommandFactory : IInterProcessCommandFactory
    {
        private readonly ILogger<InterProcessMessageConverter> _logger;
        private readonly System.Text.Json.JsonSerializerOptions _jsonOptions;

        public InterProcessCommandFactory(ILogger<InterProcessMessageConverter> logger)
        {
            _logger = logger;
            _jsonOptions = new System.Text.Json.JsonSerializerOptions();
            _jsonOptions.Converters.Add(new InterProcessMessageConverter(_logger));
        }

        /// <summary>
        /// Checks the deserialised object against each known IPC command type in turn. A null
        /// result or any other type falls through to an empty array, so a message that is not
        /// recognised yields no commands.
        /// </summary>
        public IList<Command> Create(string message)
        {
            var commandBase = message.FromJson<InterProcessCommandBase>(_jsonOptions);
            // Fully qualified because IPC.Commands and Core.Commands both define a
            // RestoreWindowCommand, and both namespaces are imported.
            if (commandBase as Velnelor.Desktop.Core.IPC.Commands.RestoreWindowCommand != null)
            {
                return new List<Command> { new Velnelor.Desktop.Core.Commands.RestoreWindowCommand() };
            }

            if (commandBase as UploadFileCommand != null)
            {
                var command = commandBase as UploadFileCommand;
                // The sending process makes the path absolute, so it is only normalised here.
                return new List<Command> {new ShowVelnelorBrowserCommand(Path.GetFullPath(command.FilePath)), new Velnelor.Desktop.Core.Commands.RestoreWindowCommand()};
            }

            if (commandBase as LoginCommand != null)
            {
                var command = commandBase as LoginCommand;
                return new List<Command> { new DesktopMessageLogin(command.Message), new Velnelor.Desktop.Core.Commands.RestoreWindowCommand() };
            }

            if (commandBase as Velnelor.Desktop.Core.IPC.Commands.OpenDocumentCommand != null)
            {
                var command = commandBase as Velnelor.Desktop.Core.IPC.Commands.OpenDocumentCommand;
                // Unlike the other cases, no window restore is appended after opening a document
                // from the web.
                return new List<Command> { new OpenDocumentFromWebCommand(command.DocumentUri) };
            }

            return new Command[] {};
        }
    }
}
