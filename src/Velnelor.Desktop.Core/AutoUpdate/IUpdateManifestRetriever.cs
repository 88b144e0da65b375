/*
 * Contract with one call that obtains an update manifest.
 */
namespace Velnelor.Desktop.Core.AutoUpdate
{
    public interface IUpdateManifestRetriever
    {
        UpdateManifest Get();
    }
}
