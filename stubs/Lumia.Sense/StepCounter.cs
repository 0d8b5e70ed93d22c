// Stand-in for the sensor SDK (Lumia.Sense): the step counter. Its readings are cumulative counts
// and times, answered from those recorded in SenseRecorder.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lumia.Sense
{
    public sealed class StepCounterReading
    {
        public StepCounterReading(DateTimeOffset timestamp, uint walkingStepCount, TimeSpan walkTime, uint runningStepCount, TimeSpan runTime)
        {
            Timestamp = timestamp;
            WalkingStepCount = walkingStepCount;
            WalkTime = walkTime;
            RunningStepCount = runningStepCount;
            RunTime = runTime;
        }

        public DateTimeOffset Timestamp { get; private set; }
        public uint WalkingStepCount { get; private set; }
        public TimeSpan WalkTime { get; private set; }
        public uint RunningStepCount { get; private set; }
        public TimeSpan RunTime { get; private set; }
    }

    /// <summary>
    /// The steps taken within a range.
    /// </summary>
    public sealed class StepCount
    {
        internal StepCount(uint walkingStepCount, uint runningStepCount)
        {
            WalkingStepCount = walkingStepCount;
            RunningStepCount = runningStepCount;
        }

        public uint WalkingStepCount { get; private set; }
        public uint RunningStepCount { get; private set; }
    }

    public sealed class StepCounter
    {
        private StepCounter()
        {
        }

        public static Task<bool> IsSupportedAsync()
        {
            // This answers from SenseRecorder rather than the device: only Unsupported gives
            // false, so a disabled sensor still counts as supported, and this call never fails.
            return Task.FromResult(SenseRecorder.IsSupported(Sensor.StepCounter));
        }

        public static Task<StepCounter> GetDefaultAsync()
        {
            return SenseRecorder.Query(Sensor.StepCounter, () => new StepCounter());
        }

        /// <summary>
        /// Neither this nor DeactivateAsync starts or stops anything here, unlike the SDK's sensor;
        /// both fail only as every query does, when the recorded state is Unsupported or Disabled.
        /// </summary>
        public Task ActivateAsync()
        {
            return SenseRecorder.Query(Sensor.StepCounter, () => true);
        }

        public Task DeactivateAsync()
        {
            return SenseRecorder.Query(Sensor.StepCounter, () => true);
        }

        /// <summary>
        /// The latest reading, or null before the first one.
        /// </summary>
        public Task<StepCounterReading> GetCurrentReadingAsync()
        {
            return GetStepCountAtAsync(DateTimeOffset.MaxValue);
        }

        public Task<StepCounterReading> GetStepCountAtAsync(DateTimeOffset time)
        {
            return SenseRecorder.Query(Sensor.StepCounter,
                () => SenseRecorder.InForce(SenseRecorder.Steps, r => r.Timestamp, time));
        }

        public Task<IList<StepCounterReading>> GetStepCountHistoryAsync(DateTimeOffset startTime, TimeSpan span)
        {
            return SenseRecorder.Query(Sensor.StepCounter,
                () => SenseRecorder.History(SenseRecorder.Steps, r => r.Timestamp, startTime, span));
        }

        /// <summary>
        /// The counts at the range's end less those at its start.
        /// </summary>
        public Task<StepCount> GetStepCountForRangeAsync(DateTimeOffset startTime, TimeSpan span)
        {
            return SenseRecorder.Query(Sensor.StepCounter, () =>
            {
                StepCounterReading start = SenseRecorder.InForce(SenseRecorder.Steps, r => r.Timestamp, startTime);
                StepCounterReading end = SenseRecorder.InForce(SenseRecorder.Steps, r => r.Timestamp, startTime + span);
                if (end == null)
                {
                    return new StepCount(0, 0);
                }
                if (start == null)
                {
                    return new StepCount(end.WalkingStepCount, end.RunningStepCount);
                }
                return new StepCount(end.WalkingStepCount - start.WalkingStepCount, end.RunningStepCount - start.RunningStepCount);
            });
        }
    }
}
