/*
 * Converts documents between the flat VelnelorDocumentToStore row, where links are strings and
 * dates are Unix timestamps, and the Document model with nested Workspace, Thumbnail, Actor and
 * Lock objects. It also builds a DesktopFile model from its stored row. Map expands the prefixed
 * stored fields (Owner, UpdatedBy, Lock, Thumbnails) into child objects, and MapToStore flattens
 * them back. The methods keep no shared state, so they can be called in any order. Some data is
 * rebuilt rather than kept on a round trip: each thumbnail's ContentLink is copied from its
 * SelfLink, and the Workspace carries only its link and title.
 */
namespace Velnelor.Desktop.Data.Mappers;

using System;
using System.IO;
using global::Velnelor.Desktop.Common.Extensions;
using global::Velnelor.Desktop.Common.Model;
using global::Velnelor.Desktop.Data.Entities;

public static class DocumentMapper
{
    public static Document Map(this VelnelorDocumentToStore velnelorDoc)
    {
        // Every stored link string goes through ToUriFromNullable, and the later null checks on
        // its result show it can yield null. Extension prefers the stored value. When that is
        // null, a null or whitespace ContentFileName gives an empty string. Otherwise
        // Path.GetExtension runs on the file name after StripInvalidFileChars and returns the
        // extension with its leading dot, so "report.pdf" gives ".pdf".
        var document = new Document
        {
            SelfLink = velnelorDoc.SelfLink.ToUriFromNullable(),
            ContentLink = velnelorDoc.ContentLink.ToUriFromNullable(),
            CreateVersionLink = velnelorDoc.CreateVersionLink.ToUriFromNullable(),
            DocumentWebLink = velnelorDoc.WebLink.ToUriFromNullable(),
            VersionHistoryLink = velnelorDoc.VersionHistoryLink.ToUriFromNullable(),
            UploadLink = velnelorDoc.UploadLink.ToUriFromNullable(),
            OfflineLink = velnelorDoc.OfflineLink.ToUriFromNullable(),
            ContentType = velnelorDoc.ContentType,
            ApprovalsLink = velnelorDoc.ApprovalsLink.ToUriFromNullable(),
            CommentsLink = velnelorDoc.CommentsLink.ToUriFromNullable(),
            PermissionsLink = velnelorDoc.PermissionsLink.ToUriFromNullable(),
            ShareLink = velnelorDoc.ShareLink.ToUriFromNullable(),
            AuditTrailLink = velnelorDoc.AuditTrailLink.ToUriFromNullable(),
            PreviewLink = velnelorDoc.PreviewLink.ToUriFromNullable(),
            ViewedLink = velnelorDoc.ViewedLink.ToUriFromNullable(),
            ParentLink = velnelorDoc.ParentLink.ToUriFromNullable(),
            MoveLink = velnelorDoc.MoveLink.ToUriFromNullable(),
            DeleteLink = velnelorDoc.DeleteLink.ToUriFromNullable(),
            LockCreateLink = velnelorDoc.LockCreateLink.ToUriFromNullable(),
            Extension = velnelorDoc.Extension ?? (string.IsNullOrWhiteSpace(velnelorDoc.ContentFileName) ? string.Empty : Path.GetExtension(velnelorDoc.ContentFileName.StripInvalidFileChars())),
            Title = velnelorDoc.Title,
            Description = velnelorDoc.Description,
            Version = velnelorDoc.Version,
            FileName = velnelorDoc.ContentFileName,
            Size = velnelorDoc.Size,
            Updated = velnelorDoc.DateLastUpdatedInVelnelorUtc.ToDateTime(),
            ProcessingStatus = velnelorDoc.ProcessingStatus,
            Views = velnelorDoc.Views,
            CommentCount = velnelorDoc.CommentCount,
            ParentTitle = velnelorDoc.ParentTitle,
            LastModifiedDate = velnelorDoc.LastModifiedDate.ToDateTimeNullable(),
            Created = velnelorDoc.DateCreatedInVelnelorUtc.ToDateTime()
        };

        // The Workspace is always created, even when both stored fields are null, so this method
        // never returns a document with a null Workspace.
        document.Workspace = new Workspace { SelfLink = velnelorDoc.WorkspaceLink.ToUriFromNullable(), Title = velnelorDoc.WorkspaceTitle };

        // A thumbnail object exists only when its converted link is non-null. Both SelfLink and
        // ContentLink are filled from the one stored link, and Type holds the size label.
        document.SmallThumbnail = velnelorDoc.ThumbnailsSmallLink.ToUriFromNullable() != null
            ? new Thumbnail { SelfLink = velnelorDoc.ThumbnailsSmallLink.ToUriFromNullable(), ContentLink = velnelorDoc.ThumbnailsSmallLink.ToUriFromNullable(), Type = "small" }
            : null;
        document.MediumThumbnail = velnelorDoc.ThumbnailsMediumLink.ToUriFromNullable() != null
            ? new Thumbnail { SelfLink = velnelorDoc.ThumbnailsMediumLink.ToUriFromNullable(), ContentLink = velnelorDoc.ThumbnailsMediumLink.ToUriFromNullable(), Type = "medium" }
            : null;
        document.LargeThumbnail = velnelorDoc.ThumbnailsLargeLink.ToUriFromNullable() != null
            ? new Thumbnail { SelfLink = velnelorDoc.ThumbnailsLargeLink.ToUriFromNullable(), ContentLink = velnelorDoc.ThumbnailsLargeLink.ToUriFromNullable(), Type = "large" }
            : null;

        // Owner is always created, even with all-null fields. UpdatedBy stays null unless its
        // converted self link is non-null.
        document.Owner = new Actor
        {
            SelfLink = velnelorDoc.OwnerLink.ToUriFromNullable(),
            AvatarLink = velnelorDoc.OwnerAvatarLink.ToUriFromNullable(),
            Name = velnelorDoc.OwnerDisplayName
        };
        document.UpdatedBy = velnelorDoc.UpdatedBySelfLink.ToUriFromNullable() != null
            ? new Actor
            {
                SelfLink = velnelorDoc.UpdatedBySelfLink.ToUriFromNullable(),
                AvatarLink = velnelorDoc.UpdatedByAvatarLink.ToUriFromNullable(),
                Name = velnelorDoc.UpdatedByDisplayName
            }
            : null;

        // The test is on the raw LockedLink string, not on the converted Uri. The stored
        // UnlockLink becomes the lock's DeleteLink, and the lock owner is always created with the
        // lock.
        if (velnelorDoc.LockedLink != null)
        {
            document.Lock = new Lock
            {
                SelfLink = velnelorDoc.LockedLink.ToUriFromNullable(),
                DeleteLink = velnelorDoc.UnlockLink.ToUriFromNullable(),
                Owner = new Actor
                {
                    Name = velnelorDoc.LockOwnerName,
                    SelfLink = velnelorDoc.LockOwnerSelfLink.ToUriFromNullable(),
                    AvatarLink = velnelorDoc.LockOwnerAvatarLink.ToUriFromNullable()
                }
            };
        }

        return document;
    }

    /// <summary>
    /// Copies a stored desktop file row into its model. WebLink becomes DocumentWebLink, and the
    /// download timestamp converts to a nullable date, so a row never written to disk can keep it
    /// empty.
    /// </summary>
    public static DesktopFile Map(this DesktopDocumentToStore document)
    {
        return new DesktopFile
        {
            SelfLink = document.SelfLink.ToUriFromNullable(),
            Version = document.Version,
            SizeInBytesInVelnelor = document.SizeInBytesInVelnelor,
            Title = document.Title,
            ContentFileName = document.ContentFileName,
            DocumentWebLink = document.WebLink.ToUriFromNullable(),
            FileName = document.FileName,
            FilePath = document.FilePath,
            ContentHash = document.ContentHash,
            SizeInBytesOnDiskOnDownload = document.SizeInBytesOnDiskOnDownload,
            LastModeOfOpenWasReadOnly = document.LastModeOfOpenWasReadOnly,
            DateWrittenToDiskOnDownload = document.DateWrittenToDiskOnDownloadUtc.ToDateTimeNullable()
        };
    }

    /// <summary>
    /// Inverse of Map(VelnelorDocumentToStore). A null Workspace, thumbnail, Owner or UpdatedBy
    /// leaves the matching stored fields null.
    /// </summary>
    public static VelnelorDocumentToStore MapToStore(this Document document)
    {
        // The null-conditional on Workspace leaves both workspace fields null when the document
        // has none. Links go back to strings through ToNullableString.
        var storeDoc = new VelnelorDocumentToStore
        {
            ContentType = document.ContentType,
            Version = document.Version,
            Title = document.Title,
            Description = document.Description,
            ContentFileName = document.FileName,
            Size = document.Size,
            Extension = document.Extension,
            WorkspaceLink = document.Workspace?.SelfLink.ToNullableString(),
            WorkspaceTitle = document.Workspace?.Title,
            ContentLink = document.ContentLink.ToNullableString(),
            CreateVersionLink = document.CreateVersionLink.ToNullableString(),
            SelfLink = document.SelfLink.ToNullableString(),
            LockCreateLink = document.LockCreateLink.ToNullableString(),
            WebLink = document.DocumentWebLink.ToNullableString(),
            VersionHistoryLink = document.VersionHistoryLink.ToNullableString()
        };

        // Lock.Owner is read without a null check, so any Lock passed in here needs an Owner. When
        // there is no lock, all five lock fields stay at the new object's defaults.
        if (document.Lock != null)
        {
            storeDoc.LockedLink = document.Lock.SelfLink.ToNullableString();
            storeDoc.LockOwnerSelfLink = document.Lock.Owner.SelfLink.ToNullableString();
            storeDoc.LockOwnerName = document.Lock.Owner.Name;
            storeDoc.LockOwnerAvatarLink = document.Lock.Owner.AvatarLink?.ToString();
            // The unlock link comes from the UnlockLink() call on the document, not from a
            // property of Lock.
            storeDoc.UnlockLink = document.UnlockLink().ToNullableString();
        }

        // Dates go back to Unix timestamps through the FromUtc conversion. This is the reverse of
        // ToDateTime and ToDateTimeNullable in Map, and the nullable LastModifiedDate uses the
        // same call.
        storeDoc.DateLastUpdatedInVelnelorUtc = document.Updated.ToUnixTimeStampFromUtc();
        storeDoc.DateCreatedInVelnelorUtc = document.Created.ToUnixTimeStampFromUtc();
        storeDoc.LastModifiedDate = document.LastModifiedDate.ToUnixTimeStampFromUtc();
        storeDoc.ProcessingStatus = document.ProcessingStatus;
        storeDoc.Views = document.Views;
        storeDoc.CommentCount = document.CommentCount;
        storeDoc.ApprovalsLink = document.ApprovalsLink.ToNullableString();
        storeDoc.CommentsLink = document.CommentsLink.ToNullableString();
        storeDoc.PermissionsLink = document.PermissionsLink.ToNullableString();
        storeDoc.ShareLink = document.ShareLink.ToNullableString();
        storeDoc.AuditTrailLink = document.AuditTrailLink?.ToString();
        storeDoc.PreviewLink = document.PreviewLink.ToNullableString();
        storeDoc.ViewedLink = document.ViewedLink.ToNullableString();
        storeDoc.ParentLink = document.ParentLink.ToNullableString();
        storeDoc.ParentTitle = document.ParentTitle;
        storeDoc.MoveLink = document.MoveLink.ToNullableString();
        storeDoc.DeleteLink = document.DeleteLink.ToNullableString();
        storeDoc.MoveLink = document.MoveLink.ToNullableString();
        // Only each thumbnail's SelfLink is stored; Map later rebuilds ContentLink from it.
        storeDoc.ThumbnailsLargeLink = document.LargeThumbnail?.SelfLink.ToNullableString();
        storeDoc.ThumbnailsMediumLink = document.MediumThumbnail?.SelfLink.ToNullableString();
        storeDoc.ThumbnailsSmallLink = document.SmallThumbnail?.SelfLink.ToNullableString();
        storeDoc.UploadLink = document.UploadLink.ToNullableString();

        // When OfflineLink is null, the stored field keeps the default of the newly created row.
        if (document.OfflineLink != null)
            storeDoc.OfflineLink = document.OfflineLink.ToNullableString();

        // Owner and UpdatedBy fields are written only when the matching actor exists; otherwise
        // they keep the row's defaults.
        if (document.Owner != null)
        {
            storeDoc.OwnerLink = document.Owner.SelfLink.ToNullableString();
            storeDoc.OwnerDisplayName = document.Owner.Name;
            storeDoc.OwnerAvatarLink = document.Owner.AvatarLink.ToNullableString();
        }

        if (document.UpdatedBy != null)
        {
            storeDoc.UpdatedBySelfLink = document.UpdatedBy.SelfLink.ToNullableString();
            storeDoc.UpdatedByDisplayName = document.UpdatedBy.Name;
            storeDoc.UpdatedByAvatarLink = document.UpdatedBy.AvatarLink.ToNullableString();
        }

        return storeDoc;
    }
}
