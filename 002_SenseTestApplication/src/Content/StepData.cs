/*
 * Plain property holders, one per kind of record, each pairing a DateTimeOffset with Lumia.Sense
 * or geolocation values; they carry no logic or validation.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace SenseTestApplication.Content
{
    /// <summary>
    /// Walking and running are kept apart, both as step counts and as time spent.
    /// </summary>
    public class StepData
    {
        public DateTimeOffset Time { get; set; }
        public uint StepsWalk { get; set; }
        public uint StepsRun { get; set; }
        public TimeSpan TimeWalk { get; set; }
        public TimeSpan TimeRun { get; set; }
    }
    public class ActivityData
    {
        public DateTimeOffset Time { get; set; }
        public Lumia.Sense.Activity Activity { get; set; }
    }
    public class RouteData
    {
        public DateTimeOffset Time { get; set; }
        public TimeSpan Duration { get; set; }
        public double Radius { get; set; }
        public Windows.Devices.Geolocation.BasicGeoposition Location { get; set; }
    }

    /// <summary>
    /// Unlike RouteData, a place carries a numeric Id and a PlaceKind next to its position and
    /// radius.
    /// </summary>
    public class PlaceData
    {
        public uint Id { get; set; }
        public DateTimeOffset Time { get; set; }
        public Lumia.Sense.PlaceKind Kind { get; set; }
        public TimeSpan LengthOfStay { get; set; }
        public Windows.Devices.Geolocation.BasicGeoposition Position { get; set; }
        public double Radius { get; set; }
    }
}
