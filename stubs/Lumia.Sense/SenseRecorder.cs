// Stand-in for the sensor SDK (Lumia.Sense), a device that these machines don't have. The phone
// records motion data on its own; here the caller (a test, the example) records the readings first,
// and every query of the SDK classes is answered from them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lumia.Sense
{
    public enum Sensor
    {
        StepCounter,
        ActivityMonitor,
        PlaceMonitor,
        TrackPointMonitor
    }

    public enum SensorState
    {
        Ready,
        Unsupported,
        Disabled
    }

    /// <summary>
    /// The data that the phone's sensors would have recorded, and whether each sensor can be used.
    /// </summary>
    public static class SenseRecorder
    {
        private static readonly Dictionary<Sensor, SensorState> _states = new Dictionary<Sensor, SensorState>();
        internal static readonly List<StepCounterReading> Steps = new List<StepCounterReading>();
        internal static readonly List<ActivityMonitorReading> Activities = new List<ActivityMonitorReading>();
        internal static readonly List<Place> Places = new List<Place>();
        internal static readonly List<TrackPoint> TrackPoints = new List<TrackPoint>();

        public static void Record(StepCounterReading reading)
        {
            Steps.Add(reading);
        }

        public static void Record(ActivityMonitorReading reading)
        {
            Activities.Add(reading);
        }

        public static void Record(Place visit)
        {
            Places.Add(visit);
        }

        public static void Record(TrackPoint point)
        {
            TrackPoints.Add(point);
        }

        public static void SetState(Sensor sensor, SensorState state)
        {
            _states[sensor] = state;
        }

        /// <summary>
        /// Forgets every reading and makes every sensor ready again.
        /// </summary>
        public static void Clear()
        {
            _states.Clear();
            Steps.Clear();
            Activities.Clear();
            Places.Clear();
            TrackPoints.Clear();
        }

        internal static bool IsSupported(Sensor sensor)
        {
            return State(sensor) != SensorState.Unsupported;
        }

        /// <summary>
        /// Runs one SDK call. A sensor that is unsupported or disabled fails the call with the
        /// HResult that SenseHelper.GetSenseError maps to SensorNotAvailable or SenseDisabled.
        /// </summary>
        internal static Task<T> Query<T>(Sensor sensor, Func<T> query)
        {
            var result = new TaskCompletionSource<T>();
            try
            {
                switch (State(sensor))
                {
                    case SensorState.Unsupported:
                        throw new SenseException(SenseErrors.SensorNotAvailable);
                    case SensorState.Disabled:
                        throw new SenseException(SenseErrors.BlockedByPrivacySettings);
                }
                result.SetResult(query());
            }
            catch (Exception e)
            {
                result.SetException(e);
            }
            return result.Task;
        }

        /// <summary>
        /// The reading in force at the given time: the latest one recorded at or before it, or
        /// null.
        /// </summary>
        internal static T InForce<T>(IEnumerable<T> recorded, Func<T, DateTimeOffset> time, DateTimeOffset at) where T : class
        {
            return recorded.Where(r => time(r) <= at).OrderBy(time).LastOrDefault();
        }

        /// <summary>
        /// The readings of a window, oldest first. The first one is the reading in force at the
        /// window's start, which may be dated before it.
        /// </summary>
        internal static IList<T> History<T>(IEnumerable<T> recorded, Func<T, DateTimeOffset> time, DateTimeOffset start, TimeSpan span) where T : class
        {
            var result = new List<T>();
            T first = InForce(recorded, time, start);
            if (first != null)
            {
                result.Add(first);
            }
            result.AddRange(recorded.Where(r => time(r) > start && time(r) < start + span).OrderBy(time));
            return result;
        }

        private static SensorState State(Sensor sensor)
        {
            SensorState state;
            return _states.TryGetValue(sensor, out state) ? state : SensorState.Ready;
        }
    }

    internal class SenseException : Exception
    {
        public SenseException(SenseErrors error)
            : base("Sense error " + error)
        {
            HResult = unchecked((int)error);
        }
    }
}
