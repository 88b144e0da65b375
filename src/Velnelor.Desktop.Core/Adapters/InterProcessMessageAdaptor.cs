/*
 * Turns an incoming inter-process message into commands through the factory and runs each one via
 * the service activator, in the order the factory returns them. A command that throws is logged,
 * with the message as a warning and the stack trace at debug level, and the loop moves on. One
 * failing command therefore does not stop the rest.
 */
using System;
using System.IO.Pipes;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.IPC;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Adapters
{
    public class InterProcessMessageAdaptor : IInterProcessMessageAdaptor
    {
        public const string Separator = "|";
        private readonly IServiceActivator _serviceActivator;
        private readonly IInterProcessCommandFactory _interProcessCommandIpcFactory;
        private readonly ILogger _log;

        public InterProcessMessageAdaptor(IServiceActivator serviceActivator, IVelnelorDesktopLogger logger, ILogger<InterProcessMessageConverter> converterLogger)
        {
            _log = logger.GetLog<InterProcessMessageAdaptor>();
            _serviceActivator = serviceActivator;
            _interProcessCommandIpcFactory = new InterProcessCommandFactory(converterLogger);
        }

        public void Process(string message)
        {
            _log.LogDebug("Received {0}", message);

            var commands = _interProcessCommandIpcFactory.Create(message);

            foreach (Command command in commands)
            {
                _log.LogDebug("Executing {0}", command.GetType().Name);

                try
                {
                    Execute(command);
                }
                catch (Exception e)
                {
                    _log.LogWarning(e.Message, []);
                    _log.LogDebug(e.StackTrace, []);
                }
            }
        }

        /// <summary>
        /// T is inferred from the argument's static type, so at its only call site it is Command
        /// rather than the runtime subclass.
        /// </summary>
        private void Execute<T>(T message)
        {
            _serviceActivator.GetServiceAndExecute(message);
        }
    }
}
