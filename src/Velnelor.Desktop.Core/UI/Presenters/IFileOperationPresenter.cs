/*
 * Declares drag-and-drop and upload handlers that take arrays of file paths; all but OnDragLeave
 * return a bool.
 */
namespace Velnelor.Desktop.Core.UI.Presenters
{
    public interface IFileOperationPresenter
    {
        bool OnDragEnter(string[] filepath);
        bool OnUploadFile(string[] filepath);
	    bool OnUploadFile(string[] filepath, string fileName, string extension);
		bool OnDragOver();
		void OnDragLeave();
    }
}
