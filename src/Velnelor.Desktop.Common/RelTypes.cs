/*
 * Holds string constants naming link relations such as self, next and prev, along with thumbnail
 * sizes and user roles. Because they are const fields, their values are compiled into every
 * assembly that uses them, so changing one requires rebuilding those assemblies.
 */
namespace Velnelor.Desktop.Common
{
    public static class RelTypes
    {
        /// <summary>
        /// The values mix styles, mostly kebab-case but camelCase in documentLibrary; keep each
        /// exactly as written, because a string key matches only on identical characters.
        /// </summary>
        public const string Self = "self";
        public const string Offline = "offline-items";
        public const string RecentItems = "recent-items";
        public const string Recommendations = "recommendations";
        public const string Approvals = "approvals";
        public const string NotificationReceived = "notifications-received";
        public const string NotificationUnseenCount = "notifications-unseen-count";
        public const string Avatar = "avatar";
        public const string Hub = "hub";
        public const string DocumentLibrary = "documentLibrary";
        public const string Changes = "changes";
        public const string WorkspaceMembers = "workspaceMembers";
        public const string Permissions = "permissions";

        public const string ThumbnailTypeSmall = "small";
        public const string ThumbnailTypeMedium = "medium";
        public const string ThumbnailTypeLarge = "large";

        public const string Content = "content";
        public const string CreateVersion = "create-version";
        public const string CreateDocument = "create-document";
        public const string Alternate = "alternate";
        /// <summary>
        /// Some names differ from their values: LockCreate is lock, Audit is audittrail and Preview
        /// is previews.
        /// </summary>
        public const string LockCreate = "lock";
        public const string VersionHistory = "version-history";
        public const string Upload = "upload";
        public const string Comments = "comments";
        public const string Share = "share";
        public const string Audit = "audittrail";
        public const string Preview = "previews";
        public const string Viewed = "viewed";
        public const string Parent = "parent";
        public const string Move = "move";
        public const string Delete = "delete";
        public const string MakeOffline = "make-offline";

        public const string Owner = "owner";
        public const string Participant = "participant";
        public const string UpdatedBy = "updated-by";

        /// <summary>
        /// Paging keys; Previous maps to the short form prev, not previous.
        /// </summary>
        public const string First = "first";
        public const string Next = "next";
        public const string Previous = "prev";
        public const string PagedFolder = "paged-folder";
    }
}
