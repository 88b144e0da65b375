/*
 * Wraps an array of document view models for the UI.
 */
namespace Velnelor.Desktop.Core.ViewModels
{
	public class DocumentsViewModel
	{
		public DocumentViewModel[] Documents { get; set; }
	}
}
