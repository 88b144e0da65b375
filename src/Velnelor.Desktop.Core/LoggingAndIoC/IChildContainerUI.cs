/*
 * Read-only access to three UI-side services: the JavaScript adaptor, the UI facade and the
 * metadata view model reader.
 */
using Velnelor.Desktop.Core.Adapters;
using Velnelor.Desktop.Core.UI;

namespace Velnelor.Desktop.Core.LoggingAndIoC
{
    public interface IChildContainerUI
    {
        IJavascriptAdaptor JavascriptAdaptor { get; }
        IUIFacade IuiFacade { get; }
        IMetaDataViewModelReader MetaDataViewModelReader { get; }
    }
}
