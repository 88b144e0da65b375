/*
 * Declares a store of user avatars keyed by user link that records a temporary file name and a
 * last-modified date.
 */
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Data;

public interface IStoreAvatar
{
    void StoreAvatarData(Uri avatarLink, Uri userLink, String tempAvatarFileName, DateTime lastModifiedDate);

    /// <summary>
    /// Takes the integer identity in the store, not a Uri.
    /// </summary>
    void UpdateAvatarFetchDate(int identityInStore, DateTime utcDate);

    void ClearAvatarFor(Uri selfLink);
        
    Avatar GetAvatarData(Uri userLink);
        
    /// <summary>
    /// The new() constraint requires T to have a parameterless constructor.
    /// </summary>
    IEnumerable<T> Query<T>(string queryString, params object[] args) where T : new();

    void Clear();
}
