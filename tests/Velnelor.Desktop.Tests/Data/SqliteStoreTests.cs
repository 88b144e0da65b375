/*
 * Exercises the SQLite-backed metadata, file-system event, avatar and local event stores against
 * database files under a fresh temp folder unique to each test instance. The constructor points
 * the legacy configuration's metadata and avatar paths into that folder, and Dispose deletes the
 * folder recursively. Each test builds its store from the shared configuration, file-system
 * wrapper and logger, writes through it and reads back. One test reads back through a second store
 * object on the same folder, so what it checks must outlast the object that wrote it.
 */
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data;
using LegacyConfiguration = Velnelor.Desktop.Common.Configuration.Configuration;

namespace Velnelor.Desktop.Tests.Data;

/// <summary>
/// One test per kind of SQLite store (plain, queue, store) on real database files in a temp folder.
/// </summary>
public class SqliteStoreTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "velnelor-stores-" + Guid.NewGuid().ToString("N"));
    private readonly LegacyConfiguration _configuration;
    private readonly FileSystemWrapper _fileSystem = new();
    private readonly VelnelorDesktopLogger _logger = new();

    public SqliteStoreTests()
    {
        // Both paths lie inside _folder, with the avatar folder nested in the metadata folder, so
        // the single recursive delete in Dispose removes both.
        _configuration = new LegacyConfiguration
        {
            FileMetadataFolderPath = Path.Combine(_folder, "FileMetadata"),
            AvatarStorePath = Path.Combine(_folder, "FileMetadata", "Avatars")
        };
    }

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void MetaDataStoreKeepsADocumentAndItsLatestFile()
    {
        var store = new MetaDataStore(_logger, _configuration, _fileSystem, new MessageHub());
        var self = new Uri("http://127.0.0.1/api/documents/7");
        store.SaveOrUpdate(new Document
        {
            SelfLink = self, Title = "Plan", Version = 2, FileName = "plan.docx", Extension = "docx",
            Updated = DateTime.UtcNow, Created = DateTime.UtcNow, Workspace = new Workspace(), Owner = new Actor { Name = "Ann" },
            Lock = new Velnelor.Desktop.Common.Model.Lock { SelfLink = new Uri(self + "/lock"), DeleteLink = new Uri(self + "/lock"), Owner = new Actor { Name = "Bob" } }
        });
        // Two files share one SelfLink: version 1 under folder a and version 2 under folder b. The
        // final assert expects the latest file to be version 2.
        store.SaveOrUpdate(new DesktopFile { SelfLink = self, Version = 1, FilePath = Path.Combine(_folder, "a", "plan.docx"), FileName = "plan.docx" });
        store.SaveOrUpdate(new DesktopFile { SelfLink = self, Version = 2, FilePath = Path.Combine(_folder, "b", "plan.docx"), FileName = "plan.docx" });

        // A second store on the same configuration does every read below. The asserts therefore
        // see only what the first store saved, not the objects it was handed.
        var reopened = new MetaDataStore(_logger, _configuration, _fileSystem, new MessageHub());
        var document = reopened.GetVelnelorDocumentFor(self);

        Assert.Equal("Plan", document.Title);
        Assert.Equal("Bob", document.Lock.Owner.Name);
        // UnlockLink must come back equal to the lock's DeleteLink, so the lock's links and its
        // owner ("Bob", not the document owner "Ann") have to survive the save and reload.
        Assert.Equal(document.Lock.DeleteLink, document.UnlockLink());
        Assert.Equal(2, reopened.GetLatestDesktopFileFor(self).Version);
    }

    [Fact]
    public void FileSystemEventStoreQueuesEventsFirstInFirstOutWithoutRepeats()
    {
        var store = new FileSystemEventStore(_logger, _configuration, _fileSystem);
        // The same path and change type are added twice. The pops below expect a.docx once, then
        // b.docx's Created event, then null once the queue is empty.
        store.Add(new FileSystemEvent { FilePath = "a.docx", ChangeType = FileSystemEventType.Changed });
        store.Add(new FileSystemEvent { FilePath = "a.docx", ChangeType = FileSystemEventType.Changed });
        store.Add(new FileSystemEvent { FilePath = "b.docx", ChangeType = FileSystemEventType.Created });

        Assert.Equal("a.docx", store.PopEvent().FilePath);
        Assert.Equal(FileSystemEventType.Created, store.PopEvent().ChangeType);
        Assert.Null(store.PopEvent());
    }

    [Fact]
    public void AvatarStoreReplacesTheAvatarOfAUser()
    {
        var store = new AvatarStore(new MessageHub(), _configuration, _logger, _fileSystem);
        var user = new Uri("http://127.0.0.1/api/users/12345");
        // Two avatars for one user: old.png dated a day back, then new.png dated now. The read
        // must give new.png.
        store.StoreAvatarData(new Uri(user + "/avatar"), user, "old.png", DateTime.UtcNow.AddDays(-1));
        store.StoreAvatarData(new Uri(user + "/avatar"), user, "new.png", DateTime.UtcNow);

        Assert.Equal("new.png", store.GetAvatarData(user).FilePath);
    }

    [Fact]
    public void LocalEventStoreTakesTheLatestDownloadAndHoldsBackADocumentBeingUploaded()
    {
        var store = new LocalEventStore(_configuration, _fileSystem, _logger);
        // The link escapes the space as %20 while the file path keeps a real space, so lookups by
        // path and by link must each match their own form.
        var self = new Uri("http://127.0.0.1/api/documents/Q3%20plan");
        var path = Path.Combine(_folder, "Q3 plan.docx");
        // Synced down, then a newer version synced over it: two download events for one path.
        var first = LocalEvent.DownloadEvent(path, self);
        // Back-dating the first download by an hour tells the two events apart. Only the second
        // one, stamped now, passes the 30-minute check below, so the later save must be the one
        // returned for the path.
        first.ChangeDateTime = DateTime.UtcNow.AddHours(-1);
        store.Save(first);
        store.Save(LocalEvent.DownloadEvent(path, self));

        Assert.True(store.GetDownloadEventForFilePath(path).ChangeDateTime > DateTime.UtcNow.AddMinutes(-30));

        // A saved change is being uploaded; a second save waits until that upload ends.
        store.Save(new LocalEvent { SelfLink = self, FilePath = path, ChangeType = FileSystemEventType.Changed, ProcessingStatus = LocalEventProcessingStatus.Pending, ChangeDateTime = DateTime.UtcNow });
        // Once the first pending change is marked as processing, the second pending change for the
        // same link is saved. The empty result means neither change is listed as pending for any
        // document.
        store.MarkPendingEventAsProcessing(self);
        store.Save(new LocalEvent { SelfLink = self, FilePath = path, ChangeType = FileSystemEventType.Changed, ProcessingStatus = LocalEventProcessingStatus.Pending, ChangeDateTime = DateTime.UtcNow.AddSeconds(5) });

        Assert.Empty(store.GetLatestPendingLocalEventsForAllDocuments());
    }
}
