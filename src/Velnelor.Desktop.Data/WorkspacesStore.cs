/*
 * Keeps the list of workspaces in a SQLite file named workspaces.dat in the settings folder. Each
 * refresh replaces the whole list, and reads return it sorted by title.
 */
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data.Entities;
using Velnelor.Desktop.Data.Mappers;
using Velnelor.Desktop.Data.SQLite;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Velnelor.Desktop.Data
{
    public class WorkspacesStore : SqlLiteStoreBase<WorkspaceData>, IWorkspacesStore
    {
        private readonly ILogger _log;

        public WorkspacesStore(IVelnelorDesktopLogger logger, IConfiguration config, IFileSystemWrapper fileSystemWrapper)
            : base(Path.Combine(config.SettingsFolderPath, "workspaces.dat"))
        {
            _log = logger.GetLog<WorkspacesStore>();
            _log.LogDebug("Creating workspace store database in {0}", config.SettingsFolderPath);
            // The folder has to exist before InitialiseSqlSchema opens a writable connection,
            // which creates the database file and the table.
            fileSystemWrapper.CreateFolderIfNotExists(config.SettingsFolderPath);
            InitialiseSqlSchema();
        }

        public void Refresh(IEnumerable<Workspace> workspaces)
        {
            _log.LogDebug("Refreshing all stored workspaces");
            // Refresh replaces everything: all rows are removed, then each workspace is inserted
            // through its own connection, so these steps are not one transaction.
            DeleteAll();
            foreach (var workspace in workspaces)
            {
                Insert(WorkspaceMapper.Map(workspace));
            }
        }

        public IEnumerable<Workspace> ReadAll()
        {
            _log.LogDebug("Reading all workspaces");
            return All().Select(w => WorkspaceMapper.Map(w)).OrderBy(w => w.Title);
        }

        public void Clear()
        {
            _log.LogDebug("Deleting all workspaces");
            DeleteAll();
        }
    }
}
