/*
 * Parses a deep link string and returns a success flag together with the parsed model.
 */
using Cyriro.Mobile.Models.DeepLink;

namespace WorkfloPlus.Core.ViewModels.Support
{
	public interface IDeepLinkParser
	{
		(bool success, DeepLinkModel deepLinkModel) ParseDeepLink(string deepLink);
	}
}
