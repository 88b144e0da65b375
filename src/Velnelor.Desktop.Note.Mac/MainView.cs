/*
 * Mac IMainView whose Show and SetTitle do nothing.
 */
using Velnelor.Desktop.Note.Core.UI;

namespace Velnelor.Desktop.Note.Mac
{
	public class MainView: IMainView
    {
        public MainView()
        {
        }

	    public void Show()
	    {
	    }

	    public void SetTitle(string title)
	    {
	    }
    }
}
