/*
 * Covariant factory that builds a view of type T from a step view model and a step counter.
 */
using WorkfloPlus.Core.ViewModels.ProcedureSteps;

namespace WorkfloPlus.Core.ViewUtilities
{
	public interface IStepViewFactory<out T>
	{
		T CreateStepView(IBaseStepViewModel stepViewModel, IStepCounter stepCounter);
	}
}
