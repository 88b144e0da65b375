using System;
using System.Net;
using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Common;

namespace Velnelor.Desktop.Core.UI
{
    /// <summary>
    /// Maps folder-load exception types to user-facing messages.
    /// Permission/access errors get their own message; other errors use the exception's display message.
    /// </summary>
    public static class FolderLoadErrorMapper
    {
        /// <summary>
        /// Returns a message for errors that occur when loading folder/workspace contents.
        /// </summary>
        public static string GetFolderContentsErrorMessage(Exception ex, string folderUri)
        {
            // A null or empty folder URI counts as not a workspace. Any URI that contains
            // "/workspaces/", in any case, counts as one.
            return MapLoadError(ex, isWorkspaceContext: IsWorkspaceUri(folderUri));
        }

        /// <summary>
        /// Returns a message for errors that occur when loading the list of available workspaces.
        /// </summary>
        public static string GetWorkspacesListErrorMessage(Exception ex)
        {
            return MapLoadError(ex, isWorkspaceContext: true);
        }

        private static string MapLoadError(Exception ex, bool isWorkspaceContext)
        {
            // Any access failure shows the same fixed text, whatever the context. Only other
            // failures fall through to the exception's own wording.
            if (IsAccessDenied(ex))
            {
                return "Can't load folder";
            }

            // For all other failures use the typed exception's display message,
            // or the exception's own message.
            return GetGenericMessage(ex);
        }

        /// <summary>
        /// Inner exceptions are checked as well, because a permission error may come wrapped in
        /// another exception. For example, a 403 nested two levels down still counts.
        /// </summary>
        private static bool IsAccessDenied(Exception ex)
        {
            // Walk the exception chain for a permission exception or an HTTP 403
            for (var current = ex; current != null; current = current.InnerException)
            {
                if (current is VelnelorPermissionException)
                    return true;

                if (current is VelnelorExceptionBase velnelorEx &&
                    velnelorEx.HttpStatusCode == HttpStatusCode.Forbidden)
                    return true;
            }

            return false;
        }

        private static bool IsWorkspaceUri(string folderUri)
        {
            return !string.IsNullOrEmpty(folderUri) &&
                   folderUri.Contains("/workspaces/", StringComparison.OrdinalIgnoreCase);
        }

        private static string GetGenericMessage(Exception ex)
        {
            // Client exceptions supply their own display text. Any other exception falls back to
            // its raw Message.
            if (ex is VelnelorExceptionBase velnelorEx)
                return velnelorEx.ToDisplayMessage();

            return ex.Message;
        }
    }
}
