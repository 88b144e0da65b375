/*
 * A document's lock; DocumentExtension treats DeleteLink as its unlock link.
 */
using System;

namespace Velnelor.Desktop.Common.Model
{
    public class Lock
    {
        public Uri SelfLink { get; set; }
        public Uri DeleteLink { get; set; }
        public Actor Owner { get; set; }
    }
}
