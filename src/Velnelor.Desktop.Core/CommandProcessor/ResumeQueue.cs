/*
 * Rebuilds both command queues when the channel is unpaused. It copies the current and queued
 * commands of the dispatcher and the authorise channel, compensating the in-flight ones, and then
 * restarts the channel, which empties both queues. It then filters the copy, compensates what it
 * drops, adds an entry-point command if none was pending, and resends the rest through the
 * authorise channel so they pass its authentication check again. If either channel is null it only
 * starts the queues.
 */
namespace Velnelor.Desktop.Core.CommandProcessor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Extensions.Logging;
    using Common.Logging;
    using Velnelor.Desktop.Core.CommandProcessor.Channels;
    using Commands;

    public class ResumeQueue : IResumeQueue
    {
        private readonly ILogger _log;
        private readonly IMessageChannelDispatcher _dispatcherChannel;
        private readonly IAuthoriseMessageChannel _authoriseChannel;

        public ResumeQueue(IMessageChannelDispatcher dispatcherChannel, IAuthoriseMessageChannel authoriseChannel)
        {
            _dispatcherChannel = dispatcherChannel;
            _authoriseChannel = authoriseChannel;
            _log = VelnelorDesktopLogger.GetALog<ResumeQueue>();
        }

        public void ResumeAllQueues()
        {
            _log.LogInformation("re-starting queues");
            // The copy must be taken before StopAndRestart, because that call clears both queues.
            var pickedUpCommands = GetCopyOfCurrentCommands();
            if (pickedUpCommands == null)
            {
                _authoriseChannel.StartCommandQueues();
                return;
            }

            _authoriseChannel.StopAndRestart();
        
            var filteredCommandList = ReduceCommandListToThoseOfInterest(pickedUpCommands);
            // Drops are found by Id, so a dropped duplicate whose Id matches a kept command is not
            // compensated.
            var skipList = pickedUpCommands.Where(c => filteredCommandList.All(fc => fc.Id != c.Id)).ToList();
            foreach (var command in skipList)
            {
                // Passes true for recovering from a connection problem, unlike the in-flight
                // commands compensated in CompensateIfSet, which pass false.
                _authoriseChannel.Compensate(command, CommandFailureReason.ConnectionProblem, true);
            }

            _log.LogInformation("Original command list:{0} filtered:{1} skipped:{2}"
                , pickedUpCommands.Count(), filteredCommandList.Count(), skipList.Count);
            
            // Sent before the filtered commands, so a fresh entry-point command is queued ahead of
            // them.
            if (pickedUpCommands.All(c => c is not GetEntryPointCommand))
            {
                _authoriseChannel.SendEntryCommand(false, true);
            }
            Array.ForEach(filteredCommandList, _authoriseChannel.Send);
        }

        /// <summary>
        /// Order is the dispatcher's current command, the authorise channel's current command, then
        /// the dispatcher's queue and the authorise channel's queue; the filter keeps the first of
        /// any duplicates, so this order decides which one survives.
        /// </summary>
        private Command[] GetCopyOfCurrentCommands()
        {
            Command authCommand;
            lock (_lockCurrentAuthCmd)
            {
                authCommand = _dispatcherChannel.CurrentCommand;
            }

            Command initCommand;
            lock (_lockCurrentInitialCmd)
            {
                initCommand = _authoriseChannel.CurrentCommand;
            }

            // A null result tells ResumeAllQueues to start the queues without a rebuild.
            if (_dispatcherChannel == null || _authoriseChannel == null)
            {
                return null;
            }        
        
            var commandList = new List<Command>();
            // In-flight commands are compensated and still added to the list, so they can be sent
            // again if the filter keeps them.
            CompensateIfSet(authCommand, commandList);
            CompensateIfSet(initCommand, commandList);

            commandList.AddRange(_dispatcherChannel.GetAllCommands());
            commandList.AddRange(_authoriseChannel.GetAllCommands());
        
            return commandList.ToArray();
        }

        private readonly object _lockCurrentInitialCmd = new object();
        private readonly object _lockCurrentAuthCmd = new object();

        /// <summary>
        /// Commands of these types are dropped on resume, and are then compensated as skipped.
        /// </summary>
        private readonly List<string> _ignoreListOnUnPause = new List<string>
                                                                 {
                                                                     typeof(OpenDocumentCommand).FullName,
                                                                     typeof(GetUserAvatarCommand).FullName,
                                                                     typeof(RefreshRecentDocumentCommand).FullName,
                                                                 };

        /// <summary>
        /// For each of these types only the first command is kept; for example, two
        /// RefreshRecentListCommand entries reduce to the first one.
        /// </summary>
        private readonly List<string> _singleListOnUnPause = new List<string>
                                                                 {
                                                                     typeof(GetEntryPointCommand).FullName,
                                                                     typeof(RefreshAllOfflineDocumentsCommand).FullName,
                                                                     typeof(RefreshRecentListCommand).FullName,
                                                                     typeof(UpdateRecentListCommand).FullName
                                                                 };

        /// <summary>
        /// Keeps the input order and the first of each duplicate. For example, [GetEntryPoint,
        /// OpenDocument, Upload(a), Upload(a), RefreshRecentList, RefreshRecentList] reduces to
        /// [GetEntryPoint, Upload(a), RefreshRecentList].
        /// </summary>
        private Command[] ReduceCommandListToThoseOfInterest(IEnumerable<Command> commandList)
        {
            var filteredCommandList = new List<Command>();
            foreach (var cmd in commandList)
            {
                // Null commands are skipped without being counted as dropped.
                if (cmd == null)
                {
                    continue;
                }
                var cmdFullName = cmd.GetType().FullName;
                if (_ignoreListOnUnPause.Any(c => c == cmdFullName))
                {
                    _log.LogInformation("Skipping {0} as found in ignore list", cmdFullName);
                    continue;
                }

                // Upload commands are deduplicated by SelfLink rather than by type, so uploads for
                // different links all stay.
                if (cmd is UploadVersionCommand localUploadCommand)
                {
                    //Only put an upload command on the list if an upload of this version and document is not already on it.
                    if (filteredCommandList.Any(c => c is UploadVersionCommand && ((UploadVersionCommand)c).SelfLink == localUploadCommand.SelfLink))
                    {
                        continue;
                    }
                }
                else if (IfAlreadyHasThisTypeOnQueueAndItShouldOnlyUnPauseWithOne(cmd, filteredCommandList))
                {
                    // Types are compared by full name, so a subclass of a single-list type is not
                    // treated as the same type.
                    continue;
                }

                filteredCommandList.Add(cmd);
            }
        
            return filteredCommandList.ToArray();
        }

        /// <summary>
        /// True only when the command's type is in the single list and a command of that exact type
        /// is already in the filtered list.
        /// </summary>
        private bool IfAlreadyHasThisTypeOnQueueAndItShouldOnlyUnPauseWithOne(Command command
            , IEnumerable<Command> commandOfInterest)
        {
            return _singleListOnUnPause.Any(fullName => fullName == command.GetType().FullName 
                                                        && commandOfInterest.Any(c => c.GetType().FullName == fullName));
        }

        /// <summary>
        /// Null commands are ignored, so a channel with no current command adds nothing.
        /// </summary>
        private void CompensateIfSet(Command commandToCompensate, List<Command> commandList)
        {
            if (commandToCompensate != null)
            {
                _authoriseChannel.Compensate(commandToCompensate, CommandFailureReason.ConnectionProblem, false);
                commandList.Add(commandToCompensate);
            }
        }
    }
}
