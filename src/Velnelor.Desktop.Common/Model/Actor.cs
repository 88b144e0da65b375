using System;

namespace Velnelor.Desktop.Common.Model
{
    /// <summary>
    /// A person named on a document: its owner, last editor or lock holder.
    /// </summary>
    public class Actor
    {
        public Uri SelfLink { get; set; }
        public Uri AvatarLink { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }
}
