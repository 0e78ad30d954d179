/*
 * Receives the confirmed list of selected strings.
 */
using System.Collections.Generic;

namespace WorkfloPlus.Core.ViewUtilities
{
	public interface ISelectionListener
	{
		void ConfirmSelection(IList<string> selections);
	}
}
