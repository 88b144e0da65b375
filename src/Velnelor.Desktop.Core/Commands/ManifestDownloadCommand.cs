/*
 * Parameterless command marked with AnonymousCommandAttribute, declaring no members of its own.
 */
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

[AnonymousCommand]
public class ManifestDownloadCommand : Command;
