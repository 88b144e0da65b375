/*
 * A workspace, as used in User.Workspaces and Document.Workspace; LastModified may be null.
 */
using System;

namespace Velnelor.Desktop.Common.Model
{
    public class Workspace
    {
        public string Title { get; set; }
        public string Type { get; set; }
        public Uri SelfLink { get; set; }
        public Uri DocumentLibraryLink { get; set; }
        public DateTime? LastModified { get; set; }
    }
}
