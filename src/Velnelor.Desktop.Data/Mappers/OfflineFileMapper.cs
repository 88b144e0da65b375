/*
 * Moves offline document data between the store row and the models. Two overloads write a row, one
 * from an OfflineDocument and one from a full Document. Each takes the offline item link as a
 * separate argument and writes it to OfflineItemLink.
 */
namespace Velnelor.Desktop.Data.Mappers;

using global::Velnelor.Desktop.Common.Extensions;
using global::Velnelor.Desktop.Common.Model;
using global::Velnelor.Desktop.Data.Entities;
using System;

public static class OfflineFileMapper
{
    /// <summary>
    /// The model's DocumentSelfLink comes from the stored SelfLink, and its SelfLink from
    /// OfflineItemLink.
    /// </summary>
    public static OfflineDocument Map(this OfflineFileData offlineFileData)
    {
        return new OfflineDocument
        {
            WebLink = offlineFileData.WebLink.ToUriFromNullable(),
            FileName = offlineFileData.FileName,
            DocumentSelfLink = offlineFileData.SelfLink.ToUriFromNullable(),
            Size = offlineFileData.FileSize,
            Extension = offlineFileData.FileExtension,
            SelfLink = offlineFileData.OfflineItemLink.ToUriFromNullable()
        };
    }

    /// <summary>
    /// The model's own SelfLink is not read; OfflineItemLink comes only from offlineItemUri, and
    /// the row's SelfLink takes DocumentSelfLink.
    /// </summary>
    public static OfflineFileData Map(this OfflineDocument offlineFileData, Uri offlineItemUri)
    {
        return new OfflineFileData
        {
            SelfLink = offlineFileData.DocumentSelfLink.ToNullableString(),
            WebLink = offlineFileData.WebLink.ToNullableString(),
            FileName = offlineFileData.FileName,
            FileExtension = offlineFileData.Extension,
            FileSize = offlineFileData.Size,
            OfflineItemLink = offlineItemUri.ToNullableString()
        };
    }

    /// <summary>
    /// Builds the same row straight from a Document. The document's SelfLink and DocumentWebLink
    /// become SelfLink and WebLink.
    /// </summary>
    public static OfflineFileData Map(this Document document, Uri offlineItemUri)
    {
        return new OfflineFileData
        {
            SelfLink = document.SelfLink.ToNullableString(),
            WebLink = document.DocumentWebLink.ToNullableString(),
            FileName = document.FileName,
            FileExtension = document.Extension,
            FileSize = document.Size,
            OfflineItemLink = offlineItemUri.ToNullableString()
        };
    }
}
