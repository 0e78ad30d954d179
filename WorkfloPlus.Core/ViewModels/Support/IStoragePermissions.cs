/*
 * Host capability that checks whether storage permission has been granted.
 */
namespace WorkfloPlus.Core.ViewModels.Support
{
	public interface IStoragePermissions : IHostCapability
	{
		bool CheckHasStoragePermission();
	}
}
