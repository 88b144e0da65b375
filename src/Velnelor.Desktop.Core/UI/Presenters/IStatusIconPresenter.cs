/*
 * Declares the icon states a status presenter can show: connected, disconnected, saturated, and
 * reset from saturation.
 */
using System.Collections.Generic;
using Velnelor.Desktop.Core.UI.Traffic;

namespace Velnelor.Desktop.Core.UI.Presenters
{
	public interface IStatusIconPresenter
	{
		void ShowStatusIconConnected();
        /// <summary>
        /// The icon is chosen from the documents whose traffic has changed.
        /// </summary>
        void ShowIconForChangedTraffic(IEnumerable<DesktopDocumentForTraffic> newTrafficFiles);
		void ShowDisconnectedStatus();
		void ShowSaturatedStatus();
		void ShowSaturatedResetStatus();
	}
}
