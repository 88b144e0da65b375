/*
 * Runs or compensates a command with the handler registered for its runtime type, not the
 * compile-time generic argument. The constructor looks up two private generic methods once, and
 * each call closes one over command.GetType() and invokes it. For example,
 * GetServiceAndExecute<Command> given an UploadVersionCommand resolves
 * ICommandHandler<UploadVersionCommand>. Each call logs how long the handler took, in
 * milliseconds.
 */
namespace Velnelor.Desktop.Core.CommandProcessor
{
    using System;
    using System.Reflection;
    using Common.Logging;
    using Microsoft.Extensions.Logging;
    using LoggingAndIoC;

    public class ServiceActivator : IServiceActivator
    {
        private readonly ILogger _log = VelnelorDesktopLogger.GetALog<ServiceActivator>();
        private readonly MethodInfo _executeMethodInfo;
        private readonly MethodInfo _compensateMethodInfo;

        public ServiceActivator()
        {
            // Failing here, in the constructor, surfaces a missing method at construction time
            // rather than on the first command.
            _executeMethodInfo = GetType().GetMethod("ExecuteMysteryHandler", BindingFlags.NonPublic | BindingFlags.Instance)
                                ?? throw new InvalidOperationException("ExecuteMysteryHandler method not found");
            _compensateMethodInfo = GetType().GetMethod("CompensateMysteryHandler", BindingFlags.NonPublic | BindingFlags.Instance)
                                ?? throw new InvalidOperationException("CompensateMysteryHandler method not found");
        }

        /// <summary>
        /// Returns the runtime type's full name, falling back to the short name, which
        /// ConsumerMessageChannel records in its list of processed commands.
        /// </summary>
        public string GetServiceAndExecute<T>(T command)
        {
            var commandRuntimeType = command.GetType();
            // MakeGenericMethod throws if the runtime type does not satisfy the Command
            // constraint, and Invoke wraps exceptions from the handler in a
            // TargetInvocationException.
            _executeMethodInfo.MakeGenericMethod(commandRuntimeType).Invoke(this, new object[] { command });
            return commandRuntimeType.FullName ?? commandRuntimeType.Name;
        }

        public void GetServiceAndCompensate<T>(T command, CommandFailureReason failureReason)
        {
            var commandRuntimeType = command.GetType();
            _compensateMethodInfo.MakeGenericMethod(commandRuntimeType).Invoke(this, new object[] { command, failureReason });
        }

        /// <summary>
        /// The time is measured only around handler.Execute, so resolving the handler is not
        /// counted.
        /// </summary>
        private void ExecuteMysteryHandler<T>(T localCommand) where T : Command
        {
            var handler = GetService<T>();
            var timeNow = DateTime.UtcNow;
            handler.Execute(localCommand);
            _log.LogInformation(string.Format("TimeToExecute {0} {1} ", typeof(T).Name, (DateTime.UtcNow - timeNow).TotalMilliseconds));
        }

        private void CompensateMysteryHandler<T>(T localCommand, CommandFailureReason failureReason) where T : Command
        {
            var handler = GetService<T>();
            var timeNow = DateTime.UtcNow;
            handler.Compensate(localCommand, failureReason);
            _log.LogInformation(string.Format("TimeToCompensate {0} {1} ", typeof(T).Name, (DateTime.UtcNow - timeNow).TotalMilliseconds));
        }

        /// <summary>
        /// Resolves the handler from the container on every call, with no caching here.
        /// </summary>
        private ICommandHandler<T> GetService<T>() where T : Command
        {
            return ModernDesktopContainer.GetHandlerFor<T>();
        }
    }
}
