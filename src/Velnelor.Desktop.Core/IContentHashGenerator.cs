/*
 * Contract that computes a content hash string for a named file.
 */
namespace Velnelor.Desktop.Core;

public interface IContentHashGenerator
{
    string GetContentHash(string fileName);
}
