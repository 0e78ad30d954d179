/*
 * Reports, as a read-only flag, whether the device is rooted.
 */
namespace WorkfloPlus.Core.ViewModels.Support
{
	public interface IRootDetector
	{
		bool IsDeviceRooted { get; }
	}
}
