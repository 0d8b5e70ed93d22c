using System;

namespace SenseTestApplication.Model
{
    /// <summary>
    /// Step counts are uint, so never negative; offsetTime keeps its UTC offset with the time.
    /// </summary>
    public class StepData
    {
        /// <summary>
        /// StepsWalk.
        /// </summary>
        public uint StepsWalk { get; set; }

        /// <summary>
        /// StepsRun.
        /// </summary>
        public uint StepsRun { get; set; }

        /// <summary>
        /// TimeWalk.
        /// </summary>
        public TimeSpan TimeWalk { get; set; }

        /// <summary>
        /// TimeRun.
        /// </summary>
        public TimeSpan TimeRun { get; set; }

        /// <summary>
        /// offsetTime.
        /// </summary>
        public DateTimeOffset offsetTime { get; set; }
    }
}
