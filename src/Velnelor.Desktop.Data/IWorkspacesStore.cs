/*
 * Declares a workspace store that is refreshed from a given collection, read back whole, or
 * cleared.
 */
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Data;

public interface IWorkspacesStore
{
    void Refresh(IEnumerable<Workspace> workspaces);

    IEnumerable<Workspace> ReadAll();

    void Clear();
}
