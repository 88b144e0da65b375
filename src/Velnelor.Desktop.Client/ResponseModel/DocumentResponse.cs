/*
 * Gathers a document's metadata: actors, lock, workspace, thumbnails, links, type information,
 * version, view count and processing status.
 */
using System;

namespace Velnelor.Desktop.Client.ResponseModel
{
    public class DocumentResponse
    {
        public ActorResponse[] Actors { get; set; }
        public DateTime Created { get; set; }
        public string Description { get; set; }
        public string Extension { get; set; }
        public LinkResponse[] Links { get; set; }
        public LockResponse Lock { get; set; }
        public string MimeType { get; set; }
        public string ProcessingStatus { get; set; }
        /// <summary>
        /// Size is a long, so values above Int32.MaxValue fit.
        /// </summary>
        public long Size { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Updated is kept as a string, unlike Created, so this class applies no date conversion to
        /// it.
        /// </summary>
        public string Updated { get; set; }
        public int Version { get; set; }
        public int Views { get; set; }
        public WorkspaceResponse Workspace { get; set; }
        public ThumbnailResponse[] Thumbnails { get; set; }
    }
}
