/*
 * The two time event kinds used in the job data contracts: paused and resumed.
 */
namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts
{
	public enum TimeEvent
	{
		Paused,
		Resumed
	}
}
