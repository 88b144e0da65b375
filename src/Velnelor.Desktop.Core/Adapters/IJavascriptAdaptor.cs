/*
 * Synchronous bridge for the hosted page: most members return their data as strings, RunCommand
 * carries an operation, a URI and where it was actioned from, and the last members report debug
 * state and page readiness and run a search.
 */
using System.Runtime.InteropServices;


namespace Velnelor.Desktop.Core.Adapters
{
    /// <summary>
    /// ComVisible with a dual interface type lets COM clients bind through IDispatch late binding
    /// as well as the vtable, and script hosts depend on that to call these members.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IJavascriptAdaptor
    {
        string GetRecents();
        
        string GetBookmarks();

        string GetBookmarkDebugInfo();

        string RefreshBookmarks();
        
        string GetAllWorkspaces();

        string GetDocument(string selfLink);

        string GetWorkspacesForBrowse();

        string GetFolderContents(string folderUri);

        string GetUserData();

        string GetLastBrowsedLocation();
        
        string GetSettingsModel();

        string GetAboutData();
        
        string GetVersionEnvironmentData();

        void RunCommand(string operation,string uri, string actionedFrom);

        bool IsDebug();
        void PageReady();
        string Search(string searchTerm);
    }
}
