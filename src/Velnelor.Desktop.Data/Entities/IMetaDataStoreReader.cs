/*
 * Declares read-only lookups over stored metadata, keyed either by local file path or by document
 * Uri, plus a generic Query whose rows become new instances of T.
 */
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Data.Entities;

public interface IMetaDataStoreReader
{
    DocumentMetadataTuple GetTupleFor(string filePath);
    Document GetVelnelorDocumentFor(Uri selfLink);
    DesktopFile GetLatestDesktopFileFor(Uri selfLink);
    DesktopFile GetLatestDesktopFileFor(Uri selfLink, bool readOnlyMode);
    IEnumerable<DesktopFile> GetDesktopFilesFor(Uri documentUri);
    DesktopFile GetDesktopFileFor(string filePath);
    IEnumerable<string> GetFilePathsForUris(IEnumerable<Uri> uris);
    /// <summary>
    /// The new() constraint requires T to have a parameterless constructor, and the query arguments
    /// follow s as a params array.
    /// </summary>
    IEnumerable<T> Query<T>(string s, params object[] args) where T : new();
}
