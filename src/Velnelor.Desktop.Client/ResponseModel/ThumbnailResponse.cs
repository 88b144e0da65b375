/*
 * Pairs a thumbnail's type string with its links.
 */
using System;

namespace Velnelor.Desktop.Client.ResponseModel
{
    public class ThumbnailResponse
    {
        public string Type { get; set; }
        public LinkResponse[] Links { get; set; }

    }
}
