// Stand-in for the sensor SDK (Lumia.Sense): the place monitor, answered from the visits recorded
// in SenseRecorder. A place's totals add up all its recorded visits.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Geolocation;

namespace Lumia.Sense
{
    public enum PlaceKind
    {
        Home,
        Work,
        Frequent,
        Known
    }

    /// <summary>
    /// One visit of a place; visits of the same place share its id.
    /// </summary>
    public sealed class Place
    {
        public Place(uint id, PlaceKind kind, BasicGeoposition position, double radius, DateTimeOffset timestamp, TimeSpan lengthOfStay)
        {
            Id = id;
            Kind = kind;
            Position = position;
            Radius = radius;
            Timestamp = timestamp;
            LengthOfStay = lengthOfStay;
        }

        public uint Id { get; private set; }
        public PlaceKind Kind { get; private set; }
        public BasicGeoposition Position { get; private set; }
        public double Radius { get; private set; }
        public DateTimeOffset Timestamp { get; private set; }
        public TimeSpan LengthOfStay { get; private set; }

        public TimeSpan TotalLengthOfStay
        {
            get { return TimeSpan.FromTicks(Visits().Sum(p => p.LengthOfStay.Ticks)); }
        }

        public uint TotalVisitCount
        {
            get { return (uint)Visits().Count(); }
        }

        private IEnumerable<Place> Visits()
        {
            return SenseRecorder.Places.Where(p => p.Id == Id);
        }
    }

    public sealed class PlaceMonitor
    {
        private PlaceMonitor()
        {
        }

        public static Task<PlaceMonitor> GetDefaultAsync()
        {
            return SenseRecorder.Query(Sensor.PlaceMonitor, () => new PlaceMonitor());
        }

        /// <summary>
        /// The visits that began within the window, oldest first.
        /// </summary>
        public Task<IList<Place>> GetPlaceHistoryAsync(DateTimeOffset startTime, TimeSpan span)
        {
            return SenseRecorder.Query(Sensor.PlaceMonitor, () => (IList<Place>)SenseRecorder.Places
                .Where(p => p.Timestamp >= startTime && p.Timestamp < startTime + span)
                .OrderBy(p => p.Timestamp).ToList());
        }

        /// <summary>
        /// Each place once, as its latest visit.
        /// </summary>
        public Task<IList<Place>> GetKnownPlacesAsync()
        {
            return SenseRecorder.Query(Sensor.PlaceMonitor, () => (IList<Place>)SenseRecorder.Places
                .GroupBy(p => p.Id)
                .Select(g => g.OrderBy(p => p.Timestamp).Last()).ToList());
        }

        /// <summary>
        /// The place's latest visit, or null for an id that was never recorded.
        /// </summary>
        public Task<Place> GetKnownPlaceAsync(uint id)
        {
            return SenseRecorder.Query(Sensor.PlaceMonitor,
                () => SenseRecorder.InForce(SenseRecorder.Places.Where(p => p.Id == id), p => p.Timestamp, DateTimeOffset.MaxValue));
        }
    }
}
