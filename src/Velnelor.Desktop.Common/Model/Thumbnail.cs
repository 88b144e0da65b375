/*
 * One preview image, used for each of Document's three thumbnail sizes.
 */
using System;

namespace Velnelor.Desktop.Common.Model
{
    public class Thumbnail
    {
        public Uri SelfLink { get; set; }
        public Uri ContentLink { get; set; }
        public string Type { get; set; }
    }
}
