/*
 * Command wrapping an UpdateManifest passed in at construction and exposed read-only to outside
 * code.
 */
using Velnelor.Desktop.Core.AutoUpdate;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class ManifestUpdatedCommand : Command
{
    public ManifestUpdatedCommand(UpdateManifest manifest)
    {
        Manifest = manifest;
    }

    public UpdateManifest Manifest { get; private set; }
}
