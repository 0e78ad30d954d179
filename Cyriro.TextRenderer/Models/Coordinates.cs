/*
 * Location of a step, held as strings, with the time it was captured.
 */
using System;

namespace Cyriro.TextRenderer.Models
{
    public class Coordinates
    {
        public string Lat { get; set; }
        public string Long { get; set; }
        public DateTime? Captured { get; set; }
    }
}
