using System;
using System.Globalization;
using System.Threading.Tasks;
using Lumia.Sense;
using SenseTestApplication.Model;
using Xunit;

namespace SenseApp.Tests
{
    public class ActivityTests : PhoneTest
    {
        /// <summary>
        /// The view model comes from GetInstance rather than a constructor, and each test records
        /// its readings before calling Initialize on it.
        /// </summary>
        private readonly ActivityViewModel _activity = ActivityViewModel.GetInstance();
        /// <summary>
        /// Midnight two days ago gives a day that has fully ended and whose day before is also in
        /// the past.
        /// </summary>
        private readonly DateTime _day = DateTime.Today.AddDays(-2);

        /// <summary>
        /// Records that the mode began at the given time; as the expected totals below read it, a
        /// mode lasts until the next recorded one.
        /// </summary>
        private static void Mode(DateTime time, Activity mode)
        {
            SenseRecorder.Record(new ActivityMonitorReading(time, mode));
        }

        [Fact]
        public async Task UpdateActivityShowsTheLatestModeAndItsTime()
        {
            // Five minutes ago, so both readings are in the past; the shown time must be the
            // Running reading's own time, not the Walking one's or the current time.
            DateTime latest = DateTime.Now.AddMinutes(-5);
            Mode(latest.AddHours(-1), Activity.Walking);
            Mode(latest, Activity.Running);
            await _activity.Initialize();

            await _activity.UpdateActivity();

            Assert.Equal("Running", _activity.CurrentActivity);
            Assert.Equal(latest.ToString("HH:mm:ss", CultureInfo.InvariantCulture), _activity.CurrentActivityTime);
        }

        [Fact]
        public async Task SummaryOfAPastDayAddsEachSpanOfTheModeAndClosesAnOpenOneAtTheDaysEnd()
        {
            // Still holds from before midnight to 07:00 (7 h), 07:30 to 18:00 (10.5 h) and 22:00
            // to the day's end, counted as 23:59:59 (1:59:59), which adds up to 19:29:59; Walking
            // is 07:00–07:30 plus 18:00–18:20, or 50 minutes.
            Mode(_day.AddHours(-2), Activity.Still);
            Mode(_day.AddHours(7), Activity.Walking);
            Mode(_day.AddHours(7.5), Activity.Still);
            Mode(_day.AddHours(18), Activity.Walking);
            Mode(_day.AddHours(18) + TimeSpan.FromMinutes(20), Activity.Running);
            Mode(_day.AddHours(22), Activity.Still);
            await _activity.Initialize();

            Assert.Equal(new TimeSpan(19, 29, 59), await _activity.ActivitySummaryFromSensor(_day, Activity.Still));
            Assert.Equal(TimeSpan.FromMinutes(50), await _activity.ActivitySummaryFromSensor(_day, Activity.Walking));
            // A mode that was never recorded sums to zero rather than failing.
            Assert.Equal(TimeSpan.Zero, await _activity.ActivitySummaryFromSensor(_day, Activity.Biking));
        }

        [Fact]
        public async Task ActivityListForDayListsNewestFirstAndNothingBeforeTheFirstReading()
        {
            Mode(_day.AddHours(8), Activity.Walking);
            Mode(_day.AddHours(9), Activity.InVehicle);
            await _activity.Initialize();

            // Each entry is the mode and its start time followed by a blank line, with the later
            // reading first.
            Assert.Equal("Activity = InVehicle\nStartTime = 09:00:00\n\nActivity = Walking\nStartTime = 08:00:00\n\n",
                await _activity.ActivityListForDay(_day));
            // The day before holds no reading, and the list for it is an empty string.
            Assert.Equal("", await _activity.ActivityListForDay(_day.AddDays(-1)));
        }

        [Fact]
        public async Task FitnessReportsAWalkThatEndsInALongStopAndLeavesOutAShortOne()
        {
            Mode(_day.AddHours(-1), Activity.Still);
            Mode(_day.AddHours(8), Activity.Walking);
            Mode(_day.AddHours(8.5), Activity.Still);
            // This second walk lasts five minutes before a stop and is absent from the expected
            // report.
            Mode(_day.AddHours(9), Activity.Walking);
            Mode(_day.AddHours(9) + TimeSpan.FromMinutes(5), Activity.Still);
            Mode(_day.AddHours(9.5), Activity.Idle);
            // Steps records walk and run step counts, with times of walk/2 and run/3 seconds.
            Steps(_day.AddHours(8), 1000, 50);
            Steps(_day.AddHours(8) + TimeSpan.FromMinutes(35), 2274, 60);
            Steps(_day.AddHours(9) + TimeSpan.FromMinutes(8), 2900, 60);
            await _activity.Initialize();

            string report = await _activity.AnalyzeHistory(_day);

            // Only the 08:00 walk is reported, 30 minutes long; 1250 steps of 0.762 m make 952.5
            // m, which agrees with the 1.0 km shown.
            Assert.Equal("Step length: 0.762 m\r\n\r\n"
                + "Activity start: " + _day.ToString("dd.MM.yy") + " 08:00\r\n"
                + "Length: 00:30:00\r\n"
                + "Type: walk\r\n"
                + "Steps walked: 1250, run: 0\r\n"
                + "Distance walked: 1.0 km, run: 0.0 km\r\n\r\n", report);
        }

        [Fact]
        public async Task SleepRunsFromLastNightsLastMovementToThisMorningsFirstLastingOne()
        {
            DateTime yesterday = DateTime.Today.AddDays(-1);
            Mode(yesterday.AddHours(20), Activity.Walking);
            Mode(yesterday.AddHours(22), Activity.Still);
            Mode(yesterday.AddHours(23.25), Activity.Walking);
            Mode(yesterday.AddHours(23.5), Activity.Still);
            Mode(DateTime.Today.AddHours(3), Activity.Moving);
            Mode(DateTime.Today.AddHours(3).AddSeconds(10), Activity.Still);
            Mode(DateTime.Today.AddHours(7), Activity.Walking);
            Mode(DateTime.Today.AddHours(7.5), Activity.Idle);
            await _activity.Initialize();

            // The start is 23:15, when the evening's last walk began, not 23:30 when it stopped;
            // the ten-second Moving at 03:00 does not end the rest, and the end is 07:00, when the
            // half-hour walk starts.
            Assert.Equal("sleep/rest started at :23:15:00\r\nsleep/rest ended at : 07:00:00\r\n",
                await _activity.RestSleepDetector(DateTime.Today));
        }

        [Fact]
        public void ActivityDateNamesTodayAndOtherDays()
        {
            // Today gets a TODAY: prefix, and any other day shows only the day number, month name
            // and year.
            _activity.UpdateActivityDate(DateTime.Today);
            Assert.Equal("TODAY: " + DateTime.Today.Day + " " + DateTime.Today.ToString("MMMM", CultureInfo.InvariantCulture) + " " + DateTime.Today.Year, _activity.AcitivityDate);

            _activity.UpdateActivityDate(_day);
            Assert.Equal(_day.Day + " " + _day.ToString("MMMM", CultureInfo.InvariantCulture) + " " + _day.Year, _activity.AcitivityDate);
        }
    }
}
