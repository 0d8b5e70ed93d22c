// Stand-in for the sensor SDK (Lumia.Sense): the track point monitor, answered from the points
// recorded in SenseRecorder.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Geolocation;

namespace Lumia.Sense
{
    public sealed class TrackPoint
    {
        public TrackPoint(uint id, BasicGeoposition position, double radius, DateTimeOffset timestamp, TimeSpan lengthOfStay)
        {
            Id = id;
            Position = position;
            Radius = radius;
            Timestamp = timestamp;
            LengthOfStay = lengthOfStay;
        }

        /// <summary>
        /// The id of the place the point lies in.
        /// </summary>
        public uint Id { get; private set; }
        public BasicGeoposition Position { get; private set; }
        public double Radius { get; private set; }
        public DateTimeOffset Timestamp { get; private set; }
        public TimeSpan LengthOfStay { get; private set; }
    }

    public interface ITrackPointMonitor
    {
        Task<IList<TrackPoint>> GetTrackPointsAsync(DateTimeOffset startTime, TimeSpan span);
        Task<TrackPoint> GetPointAtAsync(DateTimeOffset time);
    }

    public sealed class TrackPointMonitor : ITrackPointMonitor
    {
        private TrackPointMonitor()
        {
        }

        public static Task<TrackPointMonitor> GetDefaultAsync()
        {
            // This makes a monitor whatever the device is; it fails only when SenseRecorder marks
            // the sensor unsupported or disabled, whereas the SDK checks the phone itself.
            return SenseRecorder.Query(Sensor.TrackPointMonitor, () => new TrackPointMonitor());
        }

        public Task<IList<TrackPoint>> GetTrackPointsAsync(DateTimeOffset startTime, TimeSpan span)
        {
            return SenseRecorder.Query(Sensor.TrackPointMonitor,
                () => SenseRecorder.History(SenseRecorder.TrackPoints, p => p.Timestamp, startTime, span));
        }

        public Task<TrackPoint> GetPointAtAsync(DateTimeOffset time)
        {
            return SenseRecorder.Query(Sensor.TrackPointMonitor,
                () => SenseRecorder.InForce(SenseRecorder.TrackPoints, p => p.Timestamp, time));
        }
    }
}
