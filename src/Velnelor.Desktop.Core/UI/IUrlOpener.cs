/*
 * Opens a Uri, a raw parameter string, or an offline Document with a read-only flag.
 */
using System;
using Velnelor.Desktop.Common.Model;


namespace Velnelor.Desktop.Core.UI
{
    public interface IUrlOpener
    {
        void Open(Uri uri);
        void OpenOfflineUri(bool openReadOnly, Document document);
        void Open(string openParameterString);
    }
}
