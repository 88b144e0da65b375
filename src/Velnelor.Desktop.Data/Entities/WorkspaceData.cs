/*
 * Describes a workspace by type, title, self link and the link to its document library, as plain
 * strings.
 */
using System;
using System.Security.Cryptography;
using Velnelor.Desktop.Common.Model;
using SQLite;

namespace Velnelor.Desktop.Data.Entities
{
    public class WorkspaceData
    {
        public string Type { get; set; }

        public string Title { get; set; }

        public string SelfLink { get; set; }

        public string DocumentLibraryLink { get; set; }
    }
}
