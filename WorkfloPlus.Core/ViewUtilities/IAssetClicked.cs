/*
 * Parameterless callback raised when an asset is clicked.
 */
namespace WorkfloPlus.Core.ViewUtilities
{
	public interface IAssetClicked
	{
		void AssetClicked();
	}
}
