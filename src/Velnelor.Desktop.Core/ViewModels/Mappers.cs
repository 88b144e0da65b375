/*
 * Extension methods that turn API response objects and domain models into view models for the UI.
 * The library mapper builds a folder view from link relations, splits collection items by their
 * Type into folder and document view models, and hands the avatar store down to the document
 * mapper. That mapper derives lock, read-only and online-only flags from which links are present
 * and resolves the lock owner's name and local avatar path. The workspace and traffic mappers copy
 * fields, turning URIs into absolute strings.
 */
using System.Linq;
using Velnelor.Desktop.Client.Helpers;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.Traffic;
using Velnelor.Desktop.Data;

namespace Velnelor.Desktop.Core.ViewModels
{
    /// <summary>
    /// Mapping extensions from Velnelor / Domain Objects to ViewModels for the UI.
    /// </summary>
    public static class Mappers
    {
        #region Velnelor Models to VMs Mappers

        /// <summary>
        /// Copies the title and turns DocumentLibraryLink into its absolute URI string.
        /// </summary>
        public static WorkspaceViewModel Map(this Workspace workspace)
        {
            return new WorkspaceViewModel
            {
                Title = workspace.Title,
                DocumentLibraryUri = workspace.DocumentLibraryLink.AbsoluteUri
            };
        }

        /// <summary>
        /// HrefWithRel looks up a link by relation name; the paging relations come from the
        /// collection's links and the self and create-document relations from the library's own
        /// links.
        /// </summary>
        public static FolderContentViewModel Map(this DocumentLibraryResponse docLib, IStoreAvatar avatarStore)
        {
            var result = new FolderContentViewModel
            {
                SelfUri = docLib.Links.HrefWithRel("self"),
                CreateDocumentUri = docLib.Links.HrefWithRel("create-document"),
                FirstUri = docLib.Collection.Links.HrefWithRel("first"),
                NextUri = docLib.Collection.Links.HrefWithRel("next"),
                PreviousUri = docLib.Collection.Links.HrefWithRel("previews")
            };

            // The first ancestry entry is taken as the parent; an empty ancestry leaves
            // ParentFolder null through the null-conditional.
            var parentFolder = docLib.Ancestry.FirstOrDefault();
            result.ParentFolder = parentFolder?.Links.HrefWithRel("paged-folder");

            result.DisplayName = docLib.DisplayName;
            // Items whose Type is neither folder nor document land in neither array; both arrays
            // keep collection order.
            result.Folders = (from i in docLib.Collection.Items where i.Type == "folder" select Map(i)).ToArray();
            result.Documents =
                (from i in docLib.Collection.Items where i.Type == "document" select Map(i, avatarStore))
                .ToArray();

            return result;
        }

        /// <summary>
        /// Flags come from link presence: no content link means online-only viewing and an empty
        /// ContentFileName, and a content link without create-version means read-only. E.g. content
        /// present and create-version absent gives IsViewerOnlineOnly false and IsReadOnly true.
        /// </summary>
        public static DocumentViewModel Map(this DocumentLibraryItemResponse velnelorItem, IStoreAvatar avatarStore)
        {
            var createVersionLink = velnelorItem.Links.WithRel("create-version");
            var contentLink = velnelorItem.Links.WithRel("content");
            var lockOwner = velnelorItem.Lock;
            var result = new DocumentViewModel
            {
                Title = velnelorItem.Title,
                SelfUri = velnelorItem.Links.HrefWithRel("self"),
                ContentType = velnelorItem.MimeType,
                Extension = velnelorItem.Extension,
                ContentFileName = contentLink != null ? contentLink.Title : string.Empty,
                ItemType = velnelorItem.Type,
                IsLocked = velnelorItem.Lock != null,
                IsViewerOnlineOnly = contentLink == null,
                IsReadOnly = contentLink != null && createVersionLink == null,
                WebLink = velnelorItem.Links.GetLink(RelTypes.Alternate, ContentTypes.Html)?.AbsoluteUri,
            };


            if (result.IsLocked)
            {
                // SingleOrDefault throws if more than one actor has the owner rel; with none, the
                // owner name and avatar path stay unset.
                var user = lockOwner.Actors.SingleOrDefault(a => a.Rel == "owner");
                if (user != null)
                {
                    result.LockOwnerName = user.Name;
                    var avatar = avatarStore.GetAvatarData(user.SelfUri);
                    if (avatar != null && !string.IsNullOrEmpty(avatar.FilePath))
                    {
                        // The result has the form LocalFileProtocol + "://" + the escaped path, so
                        // the UI loads the avatar from local disk.
                        result.LockOwnerAvatarPath = UIFacade.LocalFileProtocol + "://" + Uri.EscapeDataString(avatar.FilePath);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The self link is read with GetLink(RelTypes.Self) and turned into its absolute URI
        /// string; the avatar store is not needed for folders.
        /// </summary>
        public static FolderViewModel Map(this DocumentLibraryItemResponse huddleitem)
        {
            return new FolderViewModel
            {
                Title = huddleitem.Title,
                SelfUri = huddleitem.Links.GetLink(RelTypes.Self).AbsoluteUri,
                ItemType = huddleitem.Type
            };
        }

        #endregion

        #region Domain Model to VMs Mappers

        /// <summary>
        /// Direction becomes its ToString text and SelfLink its absolute URI string, so the view
        /// model holds only plain values.
        /// </summary>
        public static TrafficItemViewModel Map(this DesktopDocumentForTraffic traffic)
        {
            return new TrafficItemViewModel
            {
                DownloadCompletePercentage = traffic.DownloadCompletePercentage,
                FileName = traffic.FileName,
                SelfLink = traffic.SelfLink.AbsoluteUri,
                SecondsToDownload = traffic.SecondsToDownload,
                Direction = traffic.Direction.ToString()
            };
        }

        #endregion
    }
}
