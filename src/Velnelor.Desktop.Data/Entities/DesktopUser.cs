/*
 * Holds a signed-in user's profile as plain properties, with no SQLite attributes, so the store
 * does not map it to a table. It carries links to the user's offline, recent, recommendation,
 * approval, notification and avatar resources. It also holds contact entries, workspaces, time
 * zone data and the last-modified dates of the offline list, the recent list and the profile.
 */
using System;
using System.Collections.Generic;
using Velnelor.Desktop.Data.Entities;

namespace Velnelor.Desktop.Data.Entities
{
    public class DesktopUser
    {
        /// <summary>
        /// Each contact is a Rel and Value string pair. The list can hold more than one entry with
        /// the same Rel.
        /// </summary>
        public class Contact
        {
            public string Rel { get; set; }
            public string Value { get; set; }
        }

        public Uri SelfLink { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public Uri OfflineLink { get; set; }
        public Uri RecentItemsLink { get; set; }
        public Uri RecommendationsLink { get; set; }
        public Uri ApprovalsLink { get; set; }
        public Uri NotificationsReceivedLink { get; set; }
        public Uri NotificationsUnseenCountLink { get; set; }
        public Uri AvatarLink { get; set; }
        public string LastBrowsedLocation { get; set; }
        public string DisplayName { get; set; }
        public string AboutMe { get; set; }
        public string CompanyName { get; set; }
        public string CompanyRole { get; set; }
        public IEnumerable<Contact> Contacts { get; set; }
        public IEnumerable<WorkspaceData> Workspaces { get; set; }
        public string TimeZone { get; set; }
        public int TimeZoneOffset { get; set; }
        /// <summary>
        /// These dates are nullable, so null can mean no date has been recorded yet, which is
        /// different from a real date.
        /// </summary>
        public DateTime? OfflineLastModifiedDate { get; set; }
        public DateTime? RecentLastModifiedDate { get; set; }
        
        public DateTime? UserLastModifiedDate { get; set; }
        
        public bool HasSeenLoginScreen { get; set; }
        public Uri PushLink { get; set; }
        public string GetPartialSelfUri { get; set; }
    }
}
