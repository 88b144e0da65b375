using Velnelor.Desktop.Data.Entities;

namespace Velnelor.Desktop.Data
{
    /// <summary>
    /// Keeps one current WebLinks set, read through Links and replaced by Save.
    /// </summary>
    public interface ILinkStore
    {
        WebLinks Links { get; }
        void Save(WebLinks links);
    }
}
