using System.Globalization;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
    /// <summary>
    /// Server coordinates hold latitude and longitude as strings, while the local model holds
    /// doubles.
    /// </summary>
    public class CoordinatesBuilder : ICoordinatesBuilder
    {
        public Coordinates BuildCoordinates(Cyriro.Mobile.Models.Steps.Coordinates coordinates)
        {
            return new Coordinates
            {
                Lat = coordinates.Lat.ToString(CultureInfo.InvariantCulture),
                Long = coordinates.Long.ToString(CultureInfo.InvariantCulture),
                Captured = coordinates.Captured
            };
        }

        /// <summary>
        /// double.Parse uses the invariant culture, so the string must match the format ToString
        /// produced; a null or non-numeric value throws.
        /// </summary>
        public Cyriro.Mobile.Models.Steps.Coordinates BuildCoordinates(Coordinates coordinates)
        {
            return new Cyriro.Mobile.Models.Steps.Coordinates
            {
                Lat = double.Parse(coordinates.Lat, CultureInfo.InvariantCulture),
                Long = double.Parse(coordinates.Long, CultureInfo.InvariantCulture),
                Captured = coordinates.Captured
            };
        }
    }
}
