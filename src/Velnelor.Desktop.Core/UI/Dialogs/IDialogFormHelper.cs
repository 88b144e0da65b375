/*
 * Mutable dialog description: title, message, button visibility and text, and DialogResult values
 * for the left and right buttons.
 */
namespace Velnelor.Desktop.Core.UI.Dialogs
{
	public interface IDialogFormHelper
	{
		string Title { get; set; }
		string Message { get; set; }
		/// <summary>
		/// Nullable; null leaves the icon unset.
		/// </summary>
		DialogIcon? DialogIcon { get; set; }
		bool IsButtonNegativeVisible { get; set; }
		bool IsButtonPositiveVisible { get; set; }
		DialogResult DialogResultRight { get; set; }
		string ButtonPositiveText { get; set; }
		string ButtonNegativeText { get; set; }
		DialogResult DialogResultLeft { get; set; }
	}
}
