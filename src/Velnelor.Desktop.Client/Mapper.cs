/*
 * Converts between the server's response models and the desktop client's own models in both
 * directions, and builds small JSON payloads for file events. Incoming responses are read by
 * picking hrefs out of rel-keyed link lists and actors out of rel-keyed actor lists, such as owner
 * or updated-by. Outgoing responses are rebuilt by writing values back under those same rels, so
 * Map(DocumentResponse) looks for a link under the rel that MapToResponse(Document) used for it.
 * Map(UserResponse) fills a fresh User and then runs a fixed chain of Parse steps over it; each
 * step sets its own fields and returns the same instance. All members are static extension
 * methods, and the class holds no state between calls.
 */
using Velnelor.Desktop.Client.Helpers;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Model;
using Lock = Velnelor.Desktop.Common.Model.Lock;
using User = Velnelor.Desktop.Common.Model.User;
using Version = Velnelor.Desktop.Common.Model.Version;

using System;
using System.Collections.Generic;
using System.Linq;
namespace Velnelor.Desktop.Client;

/// <summary>
/// Extension methods are chosen by the receiver type, so the many Map overloads differ only in what
/// they convert from; calls such as hc.Map() or v.Map() inside lambdas resolve to the overload for
/// the element type.
/// </summary>
public static class Mapper
{
    /// <summary>
    /// This builds an offline entry from a local file. The extension is derived from the file, without
    /// its dot as the server gives it, and
    /// no offline self or delete link is set.
    /// </summary>
    public static OfflineDocument Map(
        this DesktopFile offlineFile)
    {
        // Size is taken from SizeInBytesInVelnelor rather than from the file on disk, and
        // TrimStart removes every leading dot, so ".pdf" becomes "pdf".
        return new OfflineDocument
               {
                   WebLink = offlineFile.DocumentWebLink,
                   FileName = offlineFile.FileName,
                   DocumentSelfLink = offlineFile.SelfLink,
                   Size = offlineFile.SizeInBytesInVelnelor,
                   Extension = DocumentExtension.FileNameExtension(offlineFile).TrimStart('.')
               };
    }

    /// <summary>
    /// The anonymous object's member name becomes the JSON key, and the value is the argument's
    /// ToString text, so an argument whose text is X gives a payload with actionedFrom set to "X".
    /// </summary>
    public static string JsonForAction(this FileEventActionedFrom actionedFrom)
    {
        return new
               {
                   actionedFrom = actionedFrom.ToString()
               }
           .ToJson();
    }

    /// <summary>
    /// Called on the size itself, as size.JsonForFileSizeExtension(ext); the keys are fileSize and
    /// fileExtension, and the size is serialised as a number rather than as text.
    /// </summary>
    public static string JsonForFileSizeExtension(this long fileSize, string fileExtension)
    {
        return new
               {
                   fileSize,
                   fileExtension
               }
           .ToJson();
    }
    
    /// <summary>
    /// Unlike the two builders above, this one is not an extension method and must be called as
    /// Mapper.JsonForFileExtension(ext).
    /// </summary>
    public static string JsonForFileExtension(string fileExtension)
    {
        return new
               {
                   fileExtension
               }
           .ToJson();
    }
    
    public static User Map(this UserResponse userResponse)
    {
        // Starting from a new User means any field that the chain does not set keeps its default
        // value.
        return new User().Map(userResponse);
    }

    /// <summary>
    /// Writes into the given user and returns that same instance, so an existing User can be
    /// refreshed from a newer response instead of being replaced.
    /// </summary>
    public static User Map(this User desktopUser,
                           UserResponse userResponse)
    {
        desktopUser.SelfLink = userResponse.Links.GetLink("self");
        desktopUser.OfflineLink = userResponse.Links.GetLink("offline-items");
        desktopUser.RecentItemsLink = userResponse.Links.GetLink("recent-items");
        desktopUser.PushLink = userResponse.Links.GetLink("hub");
        // The partial self URI is derived only when a self link was found; otherwise it becomes an
        // empty string rather than null.
        desktopUser.GetPartialSelfUri = desktopUser.SelfLink != null ?
                                            desktopUser.SelfLink.GetPartialStringFromSelfUri() :
                                            string.Empty;

        // Each Parse step writes a separate set of fields, so no step overwrites another's result.
        // ParsePersonalProfile runs first, so a missing Profile stops the mapping before any later
        // step runs.
        return desktopUser.ParsePersonalProfile(userResponse)
                          .ParseLinks(userResponse)
                          .ParseCompany(userResponse)
                          .ParseContacts(userResponse)
                          .ParseTimeZone(userResponse)
                          .ParseWorkspaces(userResponse);
    }

    static User ParseWorkspaces(this User desktopUser,
                                UserResponse userResponse)
    {
        // When Membership is missing, Workspaces is reset to an empty list. When Membership exists
        // but lists no workspaces, the user's current Workspaces are left as they were.
        if (userResponse.Membership is not null)
        {
            var workspaces = userResponse.Membership.Workspaces;
            // The null test has to come before Any(), which cannot be called on a null list.
            if (workspaces is not null && workspaces.Any()) 
                desktopUser.Workspaces = workspaces.Select(hc => hc.Map()).ToList();   
        }
        else
        {
            desktopUser.Workspaces = [];
        }

        return desktopUser;
    }

    static User ParseTimeZone(this User desktopUser,
                              UserResponse userResponse)
    {
        // Internationalisation is read with no null check, so the response must carry it.
        desktopUser.TimeZone = userResponse.Internationalisation.TimeZone;
        desktopUser.TimeZoneOffset = userResponse.Internationalisation.UtcOffset;

        return desktopUser;
    }

    static User ParseContacts(this User desktopUser,
                              UserResponse userResponse)
    {
        // Contacts is used directly with Any(), so the response must carry a list, even an empty
        // one.
        var contacts = userResponse.Profile.Contacts;

        // An empty contact list leaves the user's existing Contacts untouched rather than clearing
        // them.
        if (contacts.Any()) desktopUser.Contacts = contacts.Select(hc => hc.Map()).ToList();

        return desktopUser;
    }

    static User ParseCompany(this User desktopUser,
                             UserResponse userResponse)
    {
        var company = userResponse.Profile.Company;

        // Company is optional; without it, CompanyName and CompanyRole keep their previous values.
        if (company != null)
        {
            desktopUser.CompanyName = company.Name;
            desktopUser.CompanyRole = company.Role;
        }

        return desktopUser;
    }

    static User ParseLinks(this User desktopUser,
                           UserResponse userResponse)
    {
        // These rels fill dedicated User fields; self, offline-items, recent-items and hub were
        // already read in Map before the chain started.
        var links = userResponse.Links;

        desktopUser.AvatarLink = links.GetLink("avatar");
        desktopUser.RecommendationsLink = links.GetLink("recommendations");
        desktopUser.ApprovalsLink = links.GetLink("approvals");
        desktopUser.NotificationsReceivedLink = links.GetLink("notifications-received");
        desktopUser.NotificationsUnseenCountLink = links.GetLink("notifications-unseen-count");

        return desktopUser;
    }

    static User ParsePersonalProfile(this User desktopUser,
                                     UserResponse userResponse)
    {
        // Profile and Profile.Personal are both dereferenced directly, so both must be present in
        // the response.
        var personalProfile = userResponse.Profile.Personal;
        desktopUser.DisplayName = personalProfile.DisplayName;
        desktopUser.AboutMe = personalProfile.AboutMe;
        desktopUser.FirstName = personalProfile.FirstName;
        desktopUser.Surname = personalProfile.Surname;

        return desktopUser;
    }

    static User.Contact Map(this UserProfileContactResponse hc)
    {
        // A null element in the contacts list becomes an empty Contact instead of being dropped,
        // so the mapped list has the same count as the response's list.
        if (hc != null)
            return new User.Contact
                   {
                       Value = hc.Value,
                       Rel = hc.Rel
                   };

        return new User.Contact();
    }

    public static Workspace Map(this WorkspaceResponse velnelorWorkspace)
    {
        // The self link is required, because First throws when no link has rel self. A missing
        // documentLibrary link only leaves DocumentLibraryLink null.
        return new Workspace
               {
                   Title = velnelorWorkspace.Title,
                   Type = velnelorWorkspace.Type,
                   SelfLink = velnelorWorkspace.Links.First(l => l.Rel == "self").Href,
                   DocumentLibraryLink = velnelorWorkspace.Links.FirstOrDefault(l => l.Rel == "documentLibrary")?.Href
               };
    }

    public static DesktopFile Map(this Document document) 
    {
        // FilePath and ContentFileName keep the server's file name as it is, while FileName goes
        // through StripInvalidFileChars; only FileName has those characters removed.
        return new DesktopFile
               {
                   SelfLink = document.SelfLink,
                   Version = document.Version,
                   SizeInBytesInVelnelor = document.Size,
                   Title= document.Title,
                   FilePath = document.FileName,
                   ContentFileName = document.FileName,
                   DocumentWebLink = document.DocumentWebLink,
                   FileName = document.FileName.StripInvalidFileChars()
               };
    }

    public static Lock Map(this LockResponse hlock) 
    {
        // SingleOrDefault tolerates a lock with no owner, which gives a null Owner, but it throws
        // if more than one actor has rel owner.
        var owner = hlock.Actors.SingleOrDefault(a => a.Rel == "owner");

        // The owner's self and avatar are read from the actor's SelfUri and AvatarLink properties.
        // Map(ActorResponse) reads the same two values from the actor's link list instead.
        var actor = owner == null 
                        ? null 
                        : new Actor
                          {
                              SelfLink = owner.SelfUri,
                              Name = owner.Name,
                              AvatarLink = owner.AvatarLink
                          };

        return new Lock
               {
                   SelfLink = hlock.Links.GetLink("self"),
                   DeleteLink = hlock.Links.GetLink("delete"),
                   Owner = actor
               };
    }

    public static Actor Map(
        this ActorResponse actorResponse) 
    {
        // Email is carried over here; the owner built inside Map(LockResponse) gets no Email.
        return new Actor
               {
                   SelfLink = actorResponse.Links.GetLink("self"),
                   Name = actorResponse.Name,
                   Email = actorResponse.Email,
                   AvatarLink = actorResponse.Links.GetLink("avatar")
               };
    }

    public static DocumentResponse MapToResponse(
        this Document velnelorDoc)
    {
        // Builds the server-shaped document from a Document, the reverse of Map(DocumentResponse).
        // Updated is written as text in the day-name form shown, which Map(DocumentResponse)
        // parses back with ToRfc822DateTime, while Created is copied as a typed value.
        var velnelorDocResponse = new DocumentResponse
                                {
                                    Title = velnelorDoc.Title,
                                    Version = velnelorDoc.Version,
                                    Updated = velnelorDoc.Updated.ToString("ddd, dd MMM yyyy HH:mm:ss"), //"Wed, 10 May 2023 12:59:04"
                                    ProcessingStatus = velnelorDoc.ProcessingStatus,
                                    Views = velnelorDoc.Views,
                                    Description = velnelorDoc.Description,
                                    Size = velnelorDoc.Size,
                                    Created = velnelorDoc.Created
                                };

        // workspace self link
        var workspaceLinks = new List<LinkResponse>();
        // Only the workspace's self link and title are carried over, and the Document's Workspace
        // must be non-null because both are read without a check.
        workspaceLinks.AddLink(velnelorDoc.Workspace.SelfLink,
                               "self");

        var workspace = new WorkspaceResponse
                        {
                            Links = workspaceLinks.ToArray()
                        };

        velnelorDocResponse.Workspace = workspace;
        velnelorDocResponse.Workspace.Title = velnelorDoc.Workspace.Title;

        // Map Document links
        var links = new List<LinkResponse>
                    {
                        new()
                        {
                            // The self link is put in the list directly rather than through
                            // AddLink, so a self entry is present even when SelfLink is null.
                            Rel = "self",
                            Href = velnelorDoc.SelfLink
                        }
                    }
                    .AddLink(velnelorDoc.ApprovalsLink,
                             "approvals")
                    .AddLink(velnelorDoc.CommentsLink,
                             "comments")
                    .AddLink(velnelorDoc.ContentLink,
                             "content")
                    .AddLink(velnelorDoc.CreateVersionLink,
                             "create-version")
                    .AddLink(velnelorDoc.DocumentWebLink,
                             "alternate",
                             "text/html")
                    .AddLink(velnelorDoc.UploadLink,
                             "upload")
                    .AddLink(velnelorDoc.VersionHistoryLink,
                             "version-history")
                    .AddLink(velnelorDoc.LockCreateLink,
                             "lock")
                    .AddLink(velnelorDoc.ParentLink,
                             "parent")
                    .AddLink(velnelorDoc.PermissionsLink,
                             "permissions")
                    .AddLink(velnelorDoc.ShareLink,
                             "share")
                    .AddLink(velnelorDoc.AuditTrailLink,
                             "audittrail")
                    .AddLink(velnelorDoc.PreviewLink,
                             "previews")
                    .AddLink(velnelorDoc.ViewedLink,
                             "viewed")
                    .AddLink(velnelorDoc.MoveLink,
                             "move")
                    .AddLink(velnelorDoc.DeleteLink,
                             "delete")
                    .AddLink(velnelorDoc.OfflineLink,
                             "make-offline");

        // The content and parent links are looked up again after the list is built so that extra
        // attributes can be attached to them. The content link's Title holds the file name, which
        // is where Map(DocumentResponse) reads FileName from, and SingleOrDefault simply skips the
        // step when the link is not in the list.
        var content = links.SingleOrDefault(l => l.Rel == "content");
        if (content != null)
        {
            content.Title = velnelorDoc.FileName;
            content.Type = velnelorDoc.ContentType;
        }

        // The parent link's Title carries ParentTitle, which Map(DocumentResponse) reads back from
        // the same link.
        var parentLink = links.SingleOrDefault(l => l.Rel == "parent");
        if (parentLink != null)
        {
            parentLink.Title = velnelorDoc.ParentTitle;
        }

        // Count is written only when it is positive, and Map(DocumentResponse) reads a missing
        // Count as 0, so zero and absent mean the same. Single requires exactly one comments link
        // in the list at this point.
        if (velnelorDoc.CommentCount > 0)
        {
            links.Single(l => l.Rel == "comments").Count = velnelorDoc.CommentCount;
        }


        velnelorDocResponse.Links = links.ToArray();

        // Map Actors
        var actors = new List<ActorResponse>();

        // The owner actor is added unconditionally, so Document.Owner must be set; its self and
        // avatar hrefs go into the actor's link list under those rels.
        actors.Add(new ActorResponse
                   {
                       Rel = "owner",
                       Name = velnelorDoc.Owner.Name,
                       Links = new[]
                               {
                                   new LinkResponse
                                   {
                                       Rel = "self",
                                       Href = velnelorDoc.Owner.SelfLink
                                   },
                                   new LinkResponse
                                   {
                                       Rel = "avatar",
                                       Href = velnelorDoc.Owner.AvatarLink
                                   }
                               }
                   });

        // The updated-by actor is optional. It is added only when UpdatedBy exists and has a self
        // link, so a document with no recorded editor gets just the owner actor.
        if(velnelorDoc.UpdatedBy?.SelfLink != null)
        {
            actors.Add(new ActorResponse
                       {
                           Rel = "updated-by",
                           Name = velnelorDoc.UpdatedBy?.Name,
                           Links = new[]
                                   {
                                       new LinkResponse
                                       {
                                           Rel = "self",
                                           Href = velnelorDoc.UpdatedBy?.SelfLink
                                       },
                                       new LinkResponse
                                       {
                                           Rel = "avatar",
                                           Href = velnelorDoc.UpdatedBy?.AvatarLink
                                       }
                                   }
                       });
        }

        velnelorDocResponse.Actors = actors.ToArray();

        // Map Lock
        if (velnelorDoc.Lock != null)
        {
            // The lock's Owner is read with no null check, so a Document lock must have an owner
            // here, even though Map(LockResponse) accepts a lock whose owner is missing.
            velnelorDocResponse.Lock = new LockResponse
                                     {
                                         Links = new[]
                                                 {
                                                     new LinkResponse(velnelorDoc.Lock.SelfLink,
                                                                      "self"),
                                                     new LinkResponse(velnelorDoc.Lock.DeleteLink,
                                                                      "delete")
                                                 },
                                         Actors = new[]
                                                  {
                                                      new ActorResponse
                                                      {
                                                          Rel = "owner",
                                                          Name = velnelorDoc.Lock.Owner.Name,
                                                          Links = new[]
                                                                  {
                                                                      new LinkResponse(velnelorDoc.Lock.Owner.SelfLink,
                                                                                       "self"),
                                                                      new LinkResponse(velnelorDoc.Lock.Owner.AvatarLink,
                                                                                       "avatar")
                                                                  }
                                                      }
                                                  }
                                     };
        }

        // Map Thumbnails
        var thumbnails = new List<ThumbnailResponse>();
        // Each size is written only when its SelfLink exists, so the array holds between zero and
        // three entries, keyed by Type small, medium or large.
        if(velnelorDoc.SmallThumbnail?.SelfLink != null)
        {
            thumbnails.Add(new ThumbnailResponse
                           {
                               Type = "small",
                               Links = new[]
                                       {
                                           new LinkResponse
                                           {
                                               // The link is written under rel "content", which
                                               // is the rel Map(DocumentResponse) reads
                                               // thumbnails from.
                                               Rel = "content",
                                               Href = velnelorDoc.SmallThumbnail?.SelfLink
                                           }
                                       }
                           });
        }

        // The medium entry follows the same rule as the small one: it is added only when a self
        // link exists, under the content rel.
        if(velnelorDoc.MediumThumbnail?.SelfLink != null)
        {
            thumbnails.Add(new ThumbnailResponse
                           {
                               Type = "medium",
                               Links = new[]
                                       {
                                           new LinkResponse
                                           {
                                               Rel = "content",
                                               Href = velnelorDoc.MediumThumbnail?.SelfLink
                                           }
                                       }
                           });
        }

        // The large entry follows the same rule as the small one: it is added only when a self
        // link exists, under the content rel.
        if(velnelorDoc.LargeThumbnail?.SelfLink != null)
        {
            thumbnails.Add(new ThumbnailResponse
                           {
                               Type = "large",
                               Links = new[]
                                       {
                                           new LinkResponse
                                           {
                                               Rel = "content",
                                               Href = velnelorDoc.LargeThumbnail?.SelfLink
                                           }
                                       }
                           });
        }

        // When no thumbnail exists, an empty array is stored rather than null.
        velnelorDocResponse.Thumbnails = thumbnails.ToArray();

        return velnelorDocResponse;
    }

    public static Document Map(this DocumentResponse velnelorDoc)
    {
        // Most rels are read through GetLink. Parent, comments and content are read with
        // SingleOrDefault because their Title and Count are needed as well, and SingleOrDefault
        // throws if the response repeats one of those rels.
        var selfLink = velnelorDoc.Links.GetLink("self");
        var contentLink = velnelorDoc.Links.GetLink("content");
        var createVersionLink = velnelorDoc.Links.GetLink("create-version");
        // The web link must have both rel alternate and type text/html, which matches how
        // MapToResponse(Document) writes it.
        var documentWebLink= velnelorDoc.Links.GetLink("alternate", "text/html");
        var versionHistoryLink = velnelorDoc.Links.GetLink("version-history");
        var uploadLink = velnelorDoc.Links.GetLink("upload");
        var offlineLink = velnelorDoc.Links.GetLink("make-offline");
        var approvalsLink = velnelorDoc.Links.GetLink("approvals");
        var permissionsLink = velnelorDoc.Links.GetLink("permissions");
        var shareLink = velnelorDoc.Links.GetLink("share");
        var auditTrailLink = velnelorDoc.Links.GetLink("audittrail");
        var previewLink = velnelorDoc.Links.GetLink("previews");
        var viewedLink = velnelorDoc.Links.GetLink("viewed");
        var parentLink = velnelorDoc.Links.SingleOrDefault(l => l.Rel == "parent")?.Href;
        var moveLink = velnelorDoc.Links.GetLink("move");
        var deleteLink = velnelorDoc.Links.GetLink("delete");
        var lockCreateLink = velnelorDoc.Links.GetLink("lock");
        // When Updated is null, updatedDate is null, so Updated falls back to Created further down
        // while LastModifiedDate stays null. For example, a response with no Updated and a Created
        // value C gives Updated = C and LastModifiedDate = null.
        var updatedDate = velnelorDoc.Updated != null ? velnelorDoc.Updated.ToRfc822DateTime() : (DateTime?)null;
        var fileName = velnelorDoc.Links.SingleOrDefault(l => l.Rel == "content")?.Title;
        // A missing comments link and a comments link without a Count both give a count of 0.
        var commentCount = velnelorDoc.Links.SingleOrDefault(l => l.Rel == "comments")?.Count ?? 0;
        var parentTitle = velnelorDoc.Links.SingleOrDefault(l => l.Rel == "parent")?.Title;
        var workspaceSelfLink = velnelorDoc.Workspace?.Links.GetLink("self");
        // When Actors exists, Single throws unless exactly one actor has rel owner. When Actors is
        // null, all three owner values are null, and the Owner built below still exists but is
        // empty.
        var ownerSelfLink = velnelorDoc.Actors?.Single(a => a.Rel == "owner").SelfUri;
        var ownerAvatarLink = velnelorDoc.Actors?.Single(a => a.Rel == "owner").AvatarLink;
        var ownerName = velnelorDoc.Actors?.Single(a => a.Rel == "owner").Name;
        // Updated-by is optional. If no such actor exists, all three values are null, and
        // UpdatedBy below is null because it depends on the self URI.
        var updatedBySelfLink = velnelorDoc.Actors?.SingleOrDefault(a => a.Rel == "updated-by")?.SelfUri;
        var updatedByAvatarLink = velnelorDoc.Actors?.SingleOrDefault(a => a.Rel == "updated-by")?.AvatarLink;
        var updatedByName = velnelorDoc.Actors?.SingleOrDefault(a => a.Rel == "updated-by")?.Name;
        // A thumbnail's self and content links are both set to the href stored under that size's
        // content rel; a size without that link gives a null thumbnail.
        var smallThumbnailLink = velnelorDoc.Thumbnails?.SingleOrDefault(t => t.Type == "small")?.Links.GetLink("content");

        var smallThumbnail = smallThumbnailLink == null
                                 ? null
                                 : new Thumbnail
                                   {
                                       SelfLink = smallThumbnailLink,
                                       ContentLink = smallThumbnailLink,
                                       Type = "small"
                                   };
        var mediumThumbnailLink = velnelorDoc.Thumbnails?.SingleOrDefault(t => t.Type == "medium")?.Links.GetLink("content");
        var mediumThumbnail = mediumThumbnailLink == null
                                  ? null
                                  : new Thumbnail
                                    {
                                        SelfLink = mediumThumbnailLink,
                                        ContentLink = mediumThumbnailLink,
                                        Type = "medium"
                                    };
        var largeThumbnailLink = velnelorDoc.Thumbnails?.SingleOrDefault(t => t.Type == "large")?.Links.GetLink("content");
        var largeThumbnail = largeThumbnailLink == null
                                 ? null
                                 : new Thumbnail
                                   {
                                       SelfLink = largeThumbnailLink,
                                       ContentLink = largeThumbnailLink,
                                       Type = "large"
                                   };

        // Workspace and Owner are always created, even when the response lacks them, so callers
        // get objects with null fields rather than null. UpdatedBy and Lock stay null when absent,
        // and the lock goes through Map(LockResponse).
        var returnValue = new Document
                          {
                              SelfLink = selfLink,
                              Title = velnelorDoc.Title,
                              Version = velnelorDoc.Version,
                              ContentLink = contentLink,
                              CreateVersionLink = createVersionLink,
                              DocumentWebLink = documentWebLink,
                              VersionHistoryLink = versionHistoryLink,
                              UploadLink = uploadLink,
                              OfflineLink = offlineLink,
                              ContentType = velnelorDoc.MimeType,
                              ApprovalsLink = approvalsLink,
                              CommentsLink = velnelorDoc.Links.SingleOrDefault(l => l.Rel == "comments")?.Href,
                              PermissionsLink = permissionsLink,
                              ShareLink = shareLink,
                              AuditTrailLink = auditTrailLink,
                              PreviewLink = previewLink,
                              ViewedLink = viewedLink,
                              ParentLink = parentLink,
                              MoveLink = moveLink,
                              DeleteLink = deleteLink,
                              LockCreateLink = lockCreateLink,
                              Extension = velnelorDoc.Extension,
                              Description = velnelorDoc.Description,
                              FileName = fileName,
                              Size = velnelorDoc.Size,
                              Updated = updatedDate ?? velnelorDoc.Created,
                              ProcessingStatus = velnelorDoc.ProcessingStatus,
                              Views = velnelorDoc.Views,
                              CommentCount = commentCount,
                              ParentTitle = parentTitle,
                              LastModifiedDate = updatedDate,
                              Created = velnelorDoc.Created,
                              Workspace = new Workspace
                                          {
                                              SelfLink = workspaceSelfLink,
                                              Title = velnelorDoc.Workspace?.Title
                                          },
                              SmallThumbnail = smallThumbnail,
                              MediumThumbnail = mediumThumbnail,
                              LargeThumbnail = largeThumbnail,
                              Owner = new Actor
                                      {
                                          SelfLink = ownerSelfLink,
                                          AvatarLink = ownerAvatarLink,
                                          Name = ownerName
                                      },
                              UpdatedBy = updatedBySelfLink == null
                                              ? null
                                              : new Actor
                                                {
                                                    SelfLink = updatedBySelfLink,
                                                    AvatarLink = updatedByAvatarLink,
                                                    Name = updatedByName
                                                },
                              Lock = velnelorDoc.Lock?.Map() 
                          };
        return returnValue;
    }

    public static VersionHistory Map(this VersionHistoryResponse response)
    {
        // Each version is mapped through Map(VersionResponse); Versions must be non-null, since
        // Select is called on it directly.
        return new VersionHistory
               {
                   SelfLink = response.Links.GetLink("self"),
                   Versions = response.Versions.Select(v => v.Map()).ToList()
               };
    }

    public static Version Map(this VersionResponse response)
    {
        // UpdatedBy goes through Map(ActorResponse), so its self and avatar come from that actor's
        // link list. A missing updated-by actor gives null, and a repeated one throws; Actors
        // itself must be non-null.
        return new Version
               {
                   SelfLink = response.Links.GetLink("self"),
                   Title = response.Title,
                   Description = response.Description,
                   UpdatedBy = response.Actors.SingleOrDefault(a => a.Rel == "updated-by")?.Map(),
                   ContentType = response.ContentType,
                   Created = response.Created,
                   Updated = response.Updated,
                   Size = response.Size,
                   VersionNumber = response.VersionNumber
               };
    }

    public static OfflineDocumentList Map(
        this OfflineItemsResponse response)
    {
        // Items whose target has no document are skipped before mapping, which lets
        // Map(OfflineItemResponse) dereference Target.Document; OfflineFiles can therefore be
        // shorter than Items. Every item must still have a Target.
        return new OfflineDocumentList
               {
                   SelfLink = response.Links.GetLink("self"),
                   OfflineFiles = response.Items.Where(o => o.Target.Document != null)
                                          .Select(o => o.Map())
                                          .ToList(),
                   MaxItems = response.MaxItems
               };
    }

    public static OfflineDocument Map(
        this OfflineItemResponse response)
    {
        // Available arrives as a string and goes through bool.Parse, which accepts true or false
        // in any letter case with surrounding whitespace, and throws on any other text or on null.
        return new OfflineDocument
               {
                   SelfLink = response.Links.GetLink("self"),
                   DeleteLink = response.Links.GetLink("delete"),
                   Available = bool.Parse(response.Available.Value),
                   WebLink = response.Target.Document.Links.GetLink("alternate", "text/html"),
                   DocumentSelfLink = response.Target.Document.Links.GetLink("self"),
                   Extension = response.Target.Document.Extension,
                   Size = response.Target.Document.Size
               };
    }

    public static OfflineItemsResponse MaptToResponse(
        this OfflineDocumentList list)
    {
        // Rebuilds the offline list in server form, keeping MaxItems and the list's self link, and
        // turning each offline document into an item through MapToResponse.
        var offlineItemsResponse = new OfflineItemsResponse();
        offlineItemsResponse.MaxItems = list.MaxItems;
        offlineItemsResponse.Links = new[]
                                     {
                                         new LinkResponse(list.SelfLink,
                                                          "self")
                                     };

        offlineItemsResponse.Items = list.OfflineFiles.Select(f => f.MapToResponse())
                                         .ToList();

        return offlineItemsResponse;
    }

    public static OfflineItemResponse MapToResponse(
        this OfflineDocument document)
    {
        // Every item is written with type document and with a target document, so it passes the
        // Target.Document filter in Map(OfflineItemsResponse). Available is written as lowercase
        // "true" or "false", which bool.Parse accepts when the item is read back.
        var offlineItemResponse = new OfflineItemResponse();
        offlineItemResponse.Type = "document";
        offlineItemResponse.Available = new OfflineFileAvailableResponse
                                        {
                                            Value = document.Available ? "true" : "false"
                                        };
        offlineItemResponse.Target = new OfflineItemTargetResponse
                                     {
                                         Document = new DocumentResponse
                                                    {
                                                        Extension = document.Extension,
                                                        Size = document.Size,
                                                        Links = new[]
                                                                {
                                                                    new LinkResponse(document.DocumentSelfLink,
                                                                                     "self"),
                                                                    new LinkResponse(document.WebLink,
                                                                                     "alternate")
                                                                }
                                                    }
                                     };
        offlineItemResponse.Links = new[]
                                    {
                                        new LinkResponse(document.SelfLink,
                                                         "self"),
                                        new LinkResponse(document.DeleteLink,
                                                         "delete")
                                    };

        return offlineItemResponse;
    }

    public static RecentList Map(
        this RecentListResponse response)
    {
        // Every entry in Items is mapped through Map(RecentDocumentResponse) without filtering, so
        // Items must be non-null.
        return new RecentList
               {
                   SelfLink = response.Links.GetLink("self"),
                   MaxItems = response.MaxItems,
                   Documents = response.Items.Select(i => i.Map()).ToList()
               };
    }

    public static RecentDocument Map(
        this RecentDocumentResponse response)
    {
        // Here the web link is read by rel alternate alone, with no media type, unlike
        // Map(DocumentResponse). OpenedAt is filled from the response's DateAddedUtc.
        return new RecentDocument
               {
                   SelfLink = response.Links.GetLink("self"),
                   Title = response.Title,
                   DeleteLink = response.Links.GetLink("delete"),
                   WebLink = response.Links.GetLink("alternate"),
                   Extension = response.Extension,
                   ContentType = response.ContentType,
                   OpenedAt = response.DateAddedUtc,
                   WorkspaceTitle = response.WorkspaceTitle
               };
    } 
}
