/*
 * Defines a single-method contract that receives the desired auto-start setting as one boolean
 * flag.
 */
namespace Velnelor.Desktop.Mac.UI;

public interface IAutoStartUpUpdater {
	void UpdateLoginItem (bool isAutoStartUp);
}
