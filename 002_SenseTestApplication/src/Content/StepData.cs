using System;
using System.Windows;
using System.Windows.Threading;

namespace SenseTestApplication.Content
{
    /// <summary>
    /// These are plain records of one SensorCore reading each. Values are stored as given, with no
    /// checks on range or order.
    /// </summary>
    public class StepData
    {
        public DateTimeOffset _time { get; set; }
        public uint _stepsWalk { get; set; }
        public uint _stepsRun { get; set; }
        /// <summary>
        /// Walking and running time are kept separate to match the separate step counts.
        /// </summary>
        public TimeSpan _timeWalk { get; set; }
        public TimeSpan _timeRun { get; set; }
    }
    public class ActivityData
    {
        public DateTimeOffset _time { get; set; }
        public Lumia.Sense.Activity _activity { get; set; }
    }
    public class RouteData
    {
        public DateTimeOffset _time { get; set; }
        public TimeSpan _duration { get; set; }
        public double _radius { get; set; }
        public Windows.Devices.Geolocation.BasicGeoposition _location { get; set; }
    }

    public class PlaceData
    {
        public uint _id { get; set; }
        public DateTimeOffset _time { get; set; }
        public Lumia.Sense.PlaceKind _kind { get; set; }
        public TimeSpan _lengthOfStay { get; set; }
        public Windows.Devices.Geolocation.BasicGeoposition _position { get; set; }
        public double _radius { get; set; }
    }
}
