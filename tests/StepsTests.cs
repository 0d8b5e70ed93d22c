/*
 * Tests StepViewModel totals, which are differences between cumulative readings recorded with
 * Steps(time, walking, running). A day's total is its last reading minus the last reading before
 * the day began. The view model is a shared instance from GetInstance, and each test calls
 * Initialize before querying it.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using SenseTestApplication.Model;
using Xunit;

namespace SenseApp.Tests
{
    public class StepsTests : PhoneTest
    {
        [Fact]
        public async Task TodaysCountIsMeasuredFromYesterdaysLastReading()
        {
            DateTime yesterday = DateTime.Today.AddDays(-1);
            // Today's reading of 12000/420 minus yesterday's last reading of 9500/300 gives 2500
            // and 120, and the 10:00 reading plays no part. The expected times match half a second
            // per walking step (1250 s) and a third of a second per running step (40 s).
            Steps(yesterday.AddHours(10), 1000, 90);
            Steps(yesterday.AddHours(20), 9500, 300);
            Steps(DateTimeOffset.Now, 12000, 420);
            var steps = StepViewModel.GetInstance();

            await steps.Initialize();
            Assert.True(await steps.UpdateCurrentSteps());

            // Today's counts carry a " steps" suffix, while past days give bare numbers.
            Assert.Equal("2500 steps", steps.TotalWalkingSteps);
            Assert.Equal("00:20:50", steps.TotalWalkingTime);
            Assert.Equal("120 steps", steps.TotalRuningSteps);
            Assert.Equal("00:00:40", steps.TotalRunTime);
        }

        [Fact]
        public async Task APastDaysTotalsAreCountedFromTheLastReadingBeforeIt()
        {
            DateTime day = DateTime.Today.AddDays(-3);
            // The 22:00 reading of the evening before (5000/100) is the baseline. The day's last
            // reading (8000/400) gives 3000 and 300, with times of 1500 s and 100 s.
            Steps(day.AddHours(-2), 5000, 100);
            Steps(day.AddHours(10), 6000, 150);
            Steps(day.AddHours(20), 8000, 400);
            DateTime quietDay = DateTime.Today.AddDays(-6);
            // The baseline can lie days back: 1800/90 minus 1000/30 from three days earlier gives
            // 800 and 60.
            Steps(quietDay.AddDays(-3).AddHours(20), 1000, 30);
            Steps(quietDay.AddHours(12), 1800, 90);
            var steps = StepViewModel.GetInstance();
            await steps.Initialize();

            await steps.UpdateStepsDate(day);
            Assert.Equal(day.Day + " " + day.ToString("MMMM", CultureInfo.InvariantCulture) + " " + day.Year, steps.StepsDate);
            Assert.Equal("3000", steps.TotalWalkingSteps);
            Assert.Equal(TimeSpan.FromSeconds(1500).ToString(), steps.TotalWalkingTime);
            Assert.Equal("300", steps.TotalRuningSteps);
            Assert.Equal(TimeSpan.FromSeconds(100).ToString(), steps.TotalRunTime);

            await steps.UpdateStepsDate(quietDay);
            Assert.Equal("800", steps.TotalWalkingSteps);
            Assert.Equal("60", steps.TotalRuningSteps);
        }

        [Fact]
        public async Task DayDetailsListTheDaysReadingsNewestFirst()
        {
            DateTime day = DateTime.Today.AddDays(-1);
            Steps(day.AddHours(10), 6000, 150);
            Steps(day.AddHours(20), 8000, 400);
            var steps = StepViewModel.GetInstance();
            await steps.Initialize();

            // Readings are listed with their cumulative values, newest first, each block followed
            // by a blank line.
            Assert.Equal("Walk steps = 8000\nWalk time = 01:06:40\nRun steps = 400\nRun time = 00:02:13\nTime Stamp = 20:00:00\n\n"
                + "Walk steps = 6000\nWalk time = 00:50:00\nRun steps = 150\nRun time = 00:00:50\nTime Stamp = 10:00:00\n\n",
                await steps.GetDayDetailsFromSensor(day));
        }

        [Fact]
        public async Task LastHourStartsFromTheCountInForceAnHourAgo()
        {
            var steps = StepViewModel.GetInstance();
            await steps.Initialize();
            // With no readings, nothing is returned.
            Assert.Null(await steps.GetLastHourSteps());

            Steps(DateTimeOffset.Now.AddHours(-2), 1000, 40);
            Steps(DateTimeOffset.Now.AddMinutes(-30), 1500, 40);

            // The result is the reading in force an hour ago (1000), not the 500-step difference
            // to the later reading.
            Assert.Equal(1000u, (await steps.GetLastHourSteps()).WalkingStepCount);
        }
    }
}
