/*
 * A latitude and longitude pair with an optional capture time.
 */
using System;

namespace Cyriro.Mobile.Models.Steps
{
    public class Coordinates
    {
        public double Lat { get; set; }

        public double Long { get; set; }

        public DateTime? Captured { get; set; }
    }
}
