/*
 * Helpers for arrays and lists of hypermedia links: one appends a link only when its URI exists,
 * and the others find a link by rel and return it or its href.
 */
namespace Velnelor.Desktop.Client.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    using Velnelor.Desktop.Client.ResponseModel;

    public static class VelnelorLinkExtensions
    {
        public static IList<LinkResponse> AddLink(this IList<LinkResponse> links, Uri link, string rel, string type = null)
        {
            // A null URI is skipped without error, and the same list is still returned for
            // chaining.
            if (link != null)
            {
                var l = new LinkResponse { Href = link, Rel = rel };
                if (!string.IsNullOrWhiteSpace(type))
                {
                    l.Type = type;
                }
                links.Add(l);
            }

            return links;
        }

        public static string HrefWithRel(this LinkResponse[] links, string rel)
        {
            LinkResponse link = links.WithRel(rel);

            if (link == null)
            {
                // A missing rel gives an empty string rather than null.
                return string.Empty;
            }

            return link.Href.ToString();
        }
        
        public static LinkResponse WithRel(this LinkResponse[] links, string rel)
        {
            // SingleOrDefault returns null when no link matches and throws if two links share the
            // rel.
            return links.SingleOrDefault(l => l.Rel == rel);
        }
    }
}
