/*
 * Holds a latitude and longitude as strings, with an optional time of capture.
 */
using System;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts
{
    public class Coordinates
    {
        public string Lat { get; set; }

        public string Long { get; set; }

        public DateTime? Captured { get; set; }
    }
}
