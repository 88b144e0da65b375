/*
 * Holds search results: workspaces as domain Workspace objects and documents as DocumentViewModel
 * instances.
 */
using System.Collections.Generic;
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Core.ViewModels
{
    public class SearchResultViewModel
    {
        public IEnumerable<Workspace> Workspaces { get; set; }
        public IEnumerable<DocumentViewModel> Documents { get; set; }
    }
}
