/*
 * Converts between the data-contract Coordinates and the client model Coordinates, with one
 * overload each way.
 */
namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
	public interface ICoordinatesBuilder
	{
		Coordinates BuildCoordinates(Cyriro.Mobile.Models.Steps.Coordinates coordinates);

		Cyriro.Mobile.Models.Steps.Coordinates BuildCoordinates(Coordinates coordinates);
	}
}
