/*
 * Finds the single actor or link with a given relation in a sequence, and returns null when none
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velnelor.Desktop.Client.ResponseModel
{
    public static class DynamicExtensionMethods
    {
        public static ActorResponse GetActor(this IEnumerable<ActorResponse> actors, string rel)
        {
            // Two actors with the same Rel make SingleOrDefault throw.
            return actors.SingleOrDefault(a => a.Rel == rel);
        }
        public static Uri GetLink(this IEnumerable<LinkResponse> linksToCheck, string relName, string type = null)
        {
            LinkResponse result;
            // With a non-blank type, both Rel and Type must match; otherwise Rel alone decides.
            // For two links with rel "self" and types "a" and "b", GetLink("self") throws from
            // SingleOrDefault, while GetLink("self", "b") returns the second Href.
            if (!string.IsNullOrWhiteSpace(type))
                result = linksToCheck.SingleOrDefault(l => l.Rel == relName && l.Type == type);
            else
                result = linksToCheck.SingleOrDefault(l => l.Rel == relName);
            return result != null ? result.Href : null;
        }
    }
}
