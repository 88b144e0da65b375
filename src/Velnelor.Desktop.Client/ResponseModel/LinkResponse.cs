/*
 * Models one link: its relation, target URI, title, type and a count. The two-argument constructor
 * fills only Href and Rel.
 */
using System;

namespace Velnelor.Desktop.Client.ResponseModel
{
    public class LinkResponse
    {
        public LinkResponse()
        {
            
        }

        public LinkResponse(Uri link,string rel)
        {
            this.Href = link;
            this.Rel = rel;
        }
        public string Title { get; set; }
        public string Rel { get; set; }
        public Uri Href { get; set; }
        public string Type { get; set; }
        public int Count { get; set; }
    }
}
