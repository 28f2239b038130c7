/*
 * Holds one alert event as plain settable properties: state, code and source strings, three
 * counters, first, last and last-resolved times, and a value string.
 */
using System;

namespace PritaRo
{
    // A single Alert event
    public class AlertInfo
    {
        public string state { get; set; }
        public string alertCode { get; set; }
        public string source { get; set; }
        public int count { get; set; }
        public int durationCount { get; set; }
        public int frequencyCount { get; set; }
        public DateTime first { get; set; }
        public DateTime last { get; set; }
        public DateTime lastResolved { get; set; }
        public string valueString { get; set; }
    }
}
