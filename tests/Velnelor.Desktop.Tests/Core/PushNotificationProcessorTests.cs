using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.Push;
using Velnelor.Desktop.Core.Push.Models;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.UI.Traffic;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Entities;

namespace Velnelor.Desktop.Tests.Core;

public class PushNotificationProcessorTests
{
    [Fact]
    public void APushedCheckOutOfARecentDocumentPublishesTheLockAndRefreshesTheDocument()
    {
        var document = new Uri("https://api.velnelor.test/api/documents/42");
        var deleteLink = new Uri("https://api.velnelor.test/api/users/12345/recent-items/7");
        var openedAt = new DateTime(2024, 5, 1, 9, 30, 0, DateTimeKind.Utc);
        var recents = new RecentStore();
        recents.AddOrUpdateRecentFile(new RecentDocument { SelfLink = document, DeleteLink = deleteLink, OpenedAt = openedAt });
        var commands = new RecordingCommandProcessor();
        var hub = new MessageHub();
        var lockEvents = new List<DocumentLockStatusChangedEvent>();
        hub.Subscribe<DocumentLockStatusChangedEvent>(lockEvents.Add);
        var processor = new VelnelorPushNotificationProcessor(commands, hub, new OfflineStore(), recents, new TrafficCounterInMemory());

        processor.Process(
            """{"subscriptionType":"document","subscriptionId":"https://api.velnelor.test/api/documents/42","messageType":"documentMetaDataChanged","objectId":"https://api.velnelor.test/api/documents/42","documentMetaDataChangeType":"documentCheckedOut"}""",
            new[] { new DocumentUpdatedSubscriptionMessageItem(document) }, "users/12345");

        var lockEvent = Assert.Single(lockEvents);
        Assert.Equal(document, lockEvent.DocumentUri);
        Assert.True(lockEvent.IsLocked);
        var refresh = Assert.IsType<RefreshRecentDocumentCommand>(Assert.Single(commands.Sent));
        Assert.Equal(document, refresh.DocumentUri);
        Assert.Equal(openedAt, refresh.DateAdded);
        Assert.Equal(deleteLink, refresh.DeleteUri);
    }

    private class RecordingCommandProcessor : ICommandProcessor
    {
        public List<Command> Sent { get; } = new();
        public bool IsPaused => false;
        public DateTime? PausedResumeTime { get; set; }
        public void Send<T>(T command) where T : Command => Sent.Add(command);
        public void StartCommandQueues() { }
        public void Compensate<T>(T command, CommandFailureReason failureReason, bool recoveringFromConnectionProblem) where T : Command { }
        public void Pause() { }
        public void UnPause() { }
        public void SendEntryCommand(bool fromSignIn, bool fromReconnection = false) { }
        public void StopAndRestart() { }
        public int GetTrafficCommandCount() => 0;
        public void Dispose() { }
    }

    private class RecentStore : IRecentFileStore
    {
        private readonly Dictionary<Uri, RecentDocument> _documents = new();
        public IEnumerable<RecentDocument> GetRecentFiles() => _documents.Values;
        public IEnumerable<RecentDocument> GetLatestRecentFiles(int ageInDays) => _documents.Values.Where(d => d.OpenedAt >= DateTime.UtcNow.AddDays(-ageInDays));
        public void AddOrUpdateRecentFile(RecentDocument recentFile) => _documents[recentFile.SelfLink] = recentFile;
        public void FlushAll() => _documents.Clear();
        public void Delete(Uri documentUri) => _documents.Remove(documentUri);
        public void DeleteAllRecentExcept(IEnumerable<Uri> selfLinks)
        {
            foreach (var link in _documents.Keys.Except(selfLinks).ToList())
                _documents.Remove(link);
        }
        public RecentDocument Get(Uri documentSelfLink) => _documents.GetValueOrDefault(documentSelfLink);
    }

    /// <summary>No offline documents: every lookup finds nothing.</summary>
    private class OfflineStore : IOfflineFileStore
    {
        public IEnumerable<OfflineDocument> GetOfflineFiles() => Array.Empty<OfflineDocument>();
        public void AddOrUpdateOfflineFile(OfflineFileData documentExisting) => throw new NotSupportedException();
        public void RemoveOfflineFileByDocumentUri(Uri selfLink) { }
        public void RemoveOfflineFileByOfflineUri(Uri objectId) { }
        public void FlushAll() { }
        public void MigrateOfflineFiles() { }
        public OfflineDocument Get(Uri documentSelfLink) => null;
        public OfflineDocument GetByOfflineUri(Uri offlineSelfLink) => null;
    }
}
