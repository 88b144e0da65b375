using System;
using System.Collections.Generic;
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Core.Extensions
{
    public static class MiscExtensions
    {
        /// <summary>
        /// Check that the integer is between two values
        /// </summary>
        /// <param name="value">The integer value to validate</param>
        /// <param name="min">The lower bound (inclusive) on the range</param>
        /// <param name="max">The upper bound (inclusive) on the range</param>
        public static bool Between(this int value, int min, int max)
        {
            // Both bounds are inclusive, so 5.Between(1, 5) is true. If min > max, the result is
            // always false.
            return (value >= min) && (value <= max);
        }

        /// <summary>
        /// Get the set of any users and their potentially distinct avatar URIs
        /// from the metadata of a document
        /// </summary>
        /// <param name="document">The document in question</param>
        /// <returns>The dict of user URIs and their avatar URIs</returns>
        public static Dictionary<Uri, Uri> GetAvatarUris(this Document document)
        {
            var avatarDict = new Dictionary<Uri, Uri>
            {
                { document.Owner.SelfLink, document.Owner.AvatarLink },
            };

            // Each user is keyed by SelfLink, so the first entry wins. Checking first avoids the
            // exception Add throws on a duplicate key, and the owner's avatar is kept.
            if (document.UpdatedBy != null && !avatarDict.ContainsKey(document.UpdatedBy.SelfLink))
            {
                avatarDict.Add(document.UpdatedBy.SelfLink, document.UpdatedBy.AvatarLink);
            }

            if (document.Lock != null && !avatarDict.ContainsKey(document.Lock.Owner.SelfLink))
            {
                avatarDict.Add(document.Lock.Owner.SelfLink, document.Lock.Owner.AvatarLink);
            }

            return avatarDict;
        }

        public static System.Net.HttpStatusCode HttpStatusCode(this System.Net.WebException exception)
        {
            var httpResponse = (System.Net.HttpWebResponse)exception.Response;
            if (httpResponse != null)
            {
                return httpResponse.StatusCode;
            }
            // No response arrived, so 0 is returned, which is not a real HTTP status code; callers
            // must treat it as "no reply".
            return 0;
        }
    }
}
