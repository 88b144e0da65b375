/*
 * Read-only access to view models: one document by self link, all documents, recents, bookmarks
 * and the user model.
 */
using Velnelor.Desktop.Core.ViewModels;
using System;
using System.Collections.Generic;


namespace Velnelor.Desktop.Core.UI
{
    public interface IMetaDataViewModelReader
    {
        DocumentViewModel GetDocument(Uri selfLink);
        DocumentsViewModel AllDocumentsModel { get; }
        IEnumerable<DocumentViewModel> GetRecents();
        IEnumerable<DocumentViewModel> GetBookmarks();
        UserViewModel UserModel { get; }
    }
}
