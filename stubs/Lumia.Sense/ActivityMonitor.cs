// Stand-in for the sensor SDK (Lumia.Sense): the activity monitor, answered from the readings
// recorded in SenseRecorder. Each reading is a change of mode.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lumia.Sense
{
    /// <summary>
    /// Still is the stationary mode under a second name. The raw mode 512 is running.
    /// </summary>
    public enum Activity
    {
        Unknown = 0,
        Idle = 1,
        Moving = 2,
        Stationary = 3,
        Still = Stationary,
        Walking = 4,
        InVehicle = 5,
        Biking = 6,
        Jumping = 7,
        DegradedGpsAccuracy = 8,
        Running = 512
    }

    public sealed class ActivityMonitorReading
    {
        public ActivityMonitorReading(DateTimeOffset timestamp, Activity mode)
        {
            Timestamp = timestamp;
            Mode = mode;
        }

        public DateTimeOffset Timestamp { get; private set; }
        public Activity Mode { get; private set; }
    }

    public sealed class ActivityMonitor
    {
        private ActivityMonitor()
        {
        }

        public bool Enabled { get; set; }

        public static Task<ActivityMonitor> GetDefaultAsync()
        {
            return SenseRecorder.Query(Sensor.ActivityMonitor, () => new ActivityMonitor());
        }

        public Task ActivateAsync()
        {
            return SenseRecorder.Query(Sensor.ActivityMonitor, () => true);
        }

        /// <summary>
        /// The latest reading, or null before the first one.
        /// </summary>
        public Task<ActivityMonitorReading> GetCurrentReadingAsync()
        {
            return SenseRecorder.Query(Sensor.ActivityMonitor,
                () => SenseRecorder.InForce(SenseRecorder.Activities, r => r.Timestamp, DateTimeOffset.MaxValue));
        }

        public Task<IList<ActivityMonitorReading>> GetActivityHistoryAsync(DateTimeOffset startTime, TimeSpan span)
        {
            return SenseRecorder.Query(Sensor.ActivityMonitor,
                () => SenseRecorder.History(SenseRecorder.Activities, r => r.Timestamp, startTime, span));
        }
    }
}
