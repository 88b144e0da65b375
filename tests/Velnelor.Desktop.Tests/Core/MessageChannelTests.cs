using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.CommandProcessor.Channels;
using Velnelor.Desktop.Core.LoggingAndIoC;
using VelnelorCommandProcessor = Velnelor.Desktop.Core.CommandProcessor.CommandProcessor;

namespace Velnelor.Desktop.Tests.Core;

/// <summary>
/// The message channels run commands in the order they were sent and retry a handler that hits a
/// transient failure: CommandProcessor over the channels from MessageChannelFactory, a real
/// ServiceActivator resolving the handlers below from the container, RetryableHandler for the
/// retry.
/// </summary>
public class MessageChannelTests
{
    // Anonymous commands go past sign-in, so the credentials and login parts are not needed.
    [AnonymousCommand]
    public class RecordCommand : Command
    {
        public RecordCommand(int number) => Number = number;
        public int Number { get; }
    }

    [AnonymousCommand]
    public class FlakyCommand : Command
    {
        public FlakyCommand(int number) => Number = number;
        public int Number { get; }
    }

    public class Recorder
    {
        public ConcurrentQueue<int> Done { get; } = new();
        public int FlakyAttempts;
    }

    public class RecordHandler : RetryableHandler<RecordCommand>
    {
        private readonly Recorder _recorder;

        public RecordHandler(IVelnelorDesktopLogger logger, IConfiguration configuration, Recorder recorder)
            : base(logger, configuration) => _recorder = recorder;

        protected override void OnExecute(RecordCommand command) => _recorder.Done.Enqueue(command.Number);
    }

    /// <summary>
    /// Fails with a transient server problem on its first attempt only.
    /// </summary>
    public class FlakyHandler : RetryableHandler<FlakyCommand>
    {
        private readonly Recorder _recorder;

        public FlakyHandler(IVelnelorDesktopLogger logger, IConfiguration configuration, Recorder recorder)
            : base(logger, configuration) => _recorder = recorder;

        protected override void OnExecute(FlakyCommand command)
        {
            if (Interlocked.Increment(ref _recorder.FlakyAttempts) == 1)
            {
                throw new TransientServerIssueException("server busy");
            }

            _recorder.Done.Enqueue(command.Number);
        }
    }

    /// <summary>
    /// A base interval of 0 makes RetryableHandler retry without sleeping.
    /// </summary>
    public class FastRetryConfiguration : Velnelor.Desktop.Common.Configuration.Configuration
    {
        public FastRetryConfiguration() => Retry_BaseIntervalInSeconds = 0;
    }

    private class HandlerContainer : ModernDesktopContainer
    {
        private readonly Recorder _recorder;
        private readonly IConfiguration _configuration;

        public HandlerContainer(Recorder recorder, IConfiguration configuration)
        {
            _recorder = recorder;
            _configuration = configuration;
        }

        protected override void ConfigureServices(ServiceCollection services)
        {
            services.AddLogging();
            services.AddSingleton(_recorder);
            services.AddSingleton(_configuration);
            services.AddSingleton<IVelnelorDesktopLogger, VelnelorDesktopLogger>();
            services.AddTransient<ICommandHandler<RecordCommand>, RecordHandler>();
            services.AddTransient<ICommandHandler<FlakyCommand>, FlakyHandler>();
        }
    }

    [Fact]
    public void RunsCommandsInOrderAndRetriesATransientFailure()
    {
        var recorder = new Recorder();
        var configuration = new FastRetryConfiguration();
        ModernDesktopContainer.Dispose();
        new HandlerContainer(recorder, configuration).Initialise();
        try
        {
            var hub = new MessageHub();
            // Notification view, credentials and login parts are unused for anonymous commands;
            // the jitter delay only runs on API saturation.
            using var factory = new MessageChannelFactory(null, hub, new ServiceActivator(), null, null, null, configuration);
            using var processor = new VelnelorCommandProcessor(hub, factory, null);
            processor.StartCommandQueues();

            processor.Send(new RecordCommand(1));
            processor.Send(new RecordCommand(2));
            processor.Send(new FlakyCommand(3));
            processor.Send(new RecordCommand(4));
            processor.Send(new RecordCommand(5));

            Assert.True(SpinWait.SpinUntil(() => recorder.Done.Count == 5, TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, recorder.Done.ToArray());
            Assert.Equal(2, recorder.FlakyAttempts);
            Assert.True(SpinWait.SpinUntil(() => processor.ProcessedCommandCount == 5, TimeSpan.FromSeconds(5)));
            Assert.Equal(0, processor.CompensatedCommandCount);
        }
        finally
        {
            ModernDesktopContainer.Dispose();
        }
    }
}
