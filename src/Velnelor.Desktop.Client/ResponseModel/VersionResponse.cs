/*
 * Describes one version: its number, title, description, size, content type, creation and update
 * times, the actors involved and its links.
 */
namespace Velnelor.Desktop.Client.ResponseModel
{
    using System;

    public class VersionResponse
    {
        public LinkResponse[] Links { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public ActorResponse[] Actors { get; set; }

        public int VersionNumber { get; set; }

        public long Size { get; set; }

        public DateTime Created { get; set; }

        public DateTime Updated { get; set; }

        public string ContentType { get; set; }
    }
}
