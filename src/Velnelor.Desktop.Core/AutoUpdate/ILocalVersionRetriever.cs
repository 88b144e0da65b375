/*
 * Contract that returns the local version as a System.Version.
 */
using System;

namespace Velnelor.Desktop.Core.AutoUpdate
{
    public interface ILocalVersionRetriever
    {
        Version GetLocalVersion();
    }
}
