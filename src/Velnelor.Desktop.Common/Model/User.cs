/*
 * Plain data for the signed-in user. Workspaces and Contacts start as empty lists, so enumerating
 * them needs no null check unless they are set to null.
 */
using System;
using System.Collections.Generic;

namespace Velnelor.Desktop.Common.Model
{
    /// <summary>
    /// The signed-in user: profile, links and workspaces.
    /// </summary>
    public class User
    {
        public class Contact
        {
            public string Value { get; set; }
            public string Rel { get; set; }
        }

        public Uri SelfLink { get; set; }
        public Uri OfflineLink { get; set; }
        public Uri RecentItemsLink { get; set; }
        public Uri PushLink { get; set; }
        public Uri AvatarLink { get; set; }
        public Uri RecommendationsLink { get; set; }
        public Uri ApprovalsLink { get; set; }
        public Uri NotificationsReceivedLink { get; set; }
        public Uri NotificationsUnseenCountLink { get; set; }
        /// <summary>
        /// A settable string despite its name; nothing here computes it.
        /// </summary>
        public string GetPartialSelfUri { get; set; }
        public List<Workspace> Workspaces { get; set; } = new List<Workspace>();
        public List<Contact> Contacts { get; set; } = new List<Contact>();
        public string TimeZone { get; set; }
        public int TimeZoneOffset { get; set; }
        public string CompanyName { get; set; }
        public string CompanyRole { get; set; }
        public string DisplayName { get; set; }
        public string AboutMe { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string LastBrowsedLocation { get; set; }
        public bool HasSeenLoginScreen { get; set; }
        /// <summary>
        /// These three dates are nullable, so a missing value stays distinct from
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? OfflineLastModifiedDate { get; set; }
        public DateTime? RecentLastModifiedDate { get; set; }
        public DateTime? UserLastModifiedDate { get; set; }
    }
}
