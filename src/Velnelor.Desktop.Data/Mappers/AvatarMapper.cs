/*
 * Converts stored avatar records into the Avatar model and builds new records to store for a
 * downloaded avatar image. The record keeps links as nullable strings and dates as Unix
 * timestamps.
 */
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data.Entities;
using System;

namespace Velnelor.Desktop.Data.Mappers
{
    public static class AvatarMapper
    {
        /// <summary>
        /// The record's Id becomes IdentityInStore, which ties the model back to its stored row.
        /// </summary>
        public static Avatar Map(this AvatarDataToStore avatarDataToStore)
        {
            return new Avatar
            {
                UserSelfLink = avatarDataToStore.UserSelfLink.ToUriFromNullable(),
                SelfLink = avatarDataToStore.AvatarSelfLink.ToUriFromNullable(),
                LastModifiedDate = avatarDataToStore.LastModifiedDate.ToDateTime(),
                FilePath = avatarDataToStore.AvatarFilePath,
                DateDownloadedUtc = avatarDataToStore.DateDownloadedUtc.ToDateTime(),
                IdentityInStore = avatarDataToStore.Id
            };
        }

        /// <summary>
        /// DateDownloadedUtc is set to the current UTC time when the record is created, and Id is
        /// left unset.
        /// </summary>
        public static AvatarDataToStore CreateAvatarData(Uri avatarLink, Uri userLink, string tempAvatarFileName, DateTime lastModifiedDate)
        {
            return new AvatarDataToStore
            {
                AvatarSelfLink = avatarLink.ToNullableString(),
                UserSelfLink = userLink.ToNullableString(),
                AvatarFilePath = tempAvatarFileName,
                LastModifiedDate = lastModifiedDate.ToUnixTimeStamp(),
                DateDownloadedUtc = DateTime.UtcNow.ToUnixTimeStamp()
            };
        }
    }
}
