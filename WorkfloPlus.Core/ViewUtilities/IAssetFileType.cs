/*
 * Classifies a file path as one of the six asset types.
 */
namespace WorkfloPlus.Core.ViewUtilities
{
	public enum AssetType
	{
		File,
		Image,
		Video,
		Audio,
		Url,
		Docs
	}

	public interface IAssetFileType
	{
		AssetType GetAssetType(string filePath);
	}
}
