/*
 * Single callback that refreshes a step counter.
 */
namespace WorkfloPlus.Core.ViewUtilities
{
	public interface IStepCounter
	{
		void UpdateStepCounter();
	}
}
