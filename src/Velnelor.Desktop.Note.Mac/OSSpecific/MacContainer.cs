/*
 * Adds Mac-specific registrations on top of the base container setup.
 */
using Velnelor.Desktop.Note.Core.LoggingAndIoC;
using Velnelor.Desktop.Note.Core.UI;
using Velnelor.Desktop.Common.Abstractions;


namespace Velnelor.Desktop.Note.Mac.OSSpecific
{
    public class MacContainer : BaseContainer
    {
        public MacContainer()
        {
            Configure();
        }

        protected override void Configure()
        {
            // The base registrations run first, then the Mac types for IMainView and
            // IVersionProvider are added.
            base.Configure();
	        For<IMainView, MainView>(true);

	        For<IVersionProvider, VersionProviderMac>(true);
        }
    }
}
