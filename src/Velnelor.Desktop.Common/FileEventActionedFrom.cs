namespace Velnelor.Desktop.Common
{
    /// <summary>
    /// Tracked Upload Actions
    /// </summary>
    public enum FileEventActionedFrom
    {
        /// <summary>
        /// Applied from element in Recent list
        /// </summary>
        recent,
        /// <summary>
        /// Applied from the bookmarks Page
        /// </summary>
        bookmarks,

        /// <summary>
        /// Applied directly from the workspace page
        /// </summary>
        workspace,

        /// <summary>
        /// Applied from the filter search page - search within box
        /// </summary>
        filter,

        /// <summary>
        /// Opened from file system dialog box and selected
        /// </summary>
        openDialog,
    }
}
