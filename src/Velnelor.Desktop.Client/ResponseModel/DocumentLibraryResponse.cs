/*
 * Describes a document library with its texts, times, workspace, actors and ancestry, and nests a
 * DocumentLibraryCollectionResponse whose items are the entries listed in it.
 */
using System;

namespace Velnelor.Desktop.Client.ResponseModel
{
    public class DocumentLibraryResponse
    {
        public LinkResponse[] Links { get; set; }
        public DocumentLibraryCollectionResponse Collection { get; set; }
        public string Title { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public DateTime Updated { get; set; }
        public DateTime Created { get; set; }
        public WorkspaceResponse Workspace { get; set; }
        public ActorResponse[] Actors { get; set; }
        public AncestryResponse[] Ancestry { get; set; }

    }
}
