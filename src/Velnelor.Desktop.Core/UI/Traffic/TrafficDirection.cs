/*
 * Names the two directions a transfer can take: download or upload.
 */
namespace Velnelor.Desktop.Core.UI.Traffic
{
	public enum TrafficDirection
	{
		Download,
		Upload
	}
}
