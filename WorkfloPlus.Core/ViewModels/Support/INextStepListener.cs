/*
 * Asynchronous move to the next step when not in a form; takes an optional skipValidation flag.
 */
using System.Threading.Tasks;

namespace WorkfloPlus.Core.ViewModels.Support
{
	public interface INextStepListener
	{
		Task GoToNextStepWhenNotInFormAsync(bool skipValidation = false);
	}
}
