/*
 * Adds to the base file-system contract a call that builds a new avatar file path from the
 * application configuration.
 */
using Velnelor.Desktop.Common.Configuration;

namespace Velnelor.Desktop.Common.Abstractions.Common
{
    public interface IFileSystemWrapper : IFileSystemWrapperBase
    {
        string GetNewAvatarPath(IConfiguration configuration);
    }
}
