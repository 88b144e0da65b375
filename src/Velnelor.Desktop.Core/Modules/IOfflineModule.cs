/*
 * Adds one offline file by its Uri link, or refreshes all offline files without arguments.
 */
using System;

namespace Velnelor.Desktop.Core.Modules
{
    public interface IOfflineModule
    {
        void AddNewOfflineFile(Uri offlineLink);
        void RefreshOfflineFiles();
    }
}
