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
                Lat = coordinates.Lat.ToString(),
                Long = coordinates.Long.ToString(),
                Captured = coordinates.Captured
            };
        }

        /// <summary>
        /// double.Parse uses the current culture, so the string must match the format ToString
        /// produced; a null or non-numeric value throws.
        /// </summary>
        public Cyriro.Mobile.Models.Steps.Coordinates BuildCoordinates(Coordinates coordinates)
        {
            return new Cyriro.Mobile.Models.Steps.Coordinates
            {
                Lat = double.Parse(coordinates.Lat),
                Long = double.Parse(coordinates.Long),
                Captured = coordinates.Captured
            };
        }
    }
}
