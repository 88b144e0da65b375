/*
 * Pairs a Document with its DesktopFile so both travel together.
 */
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Data.Entities
{
    public class DocumentMetadataTuple
    {
        public Document Document { get; set; }
        public DesktopFile DesktopFile { get; set; }
    }
}
