/*
 * Tests of the three logs that the app keeps in isolated storage (activity.txt, places.txt and
 * stepdata.txt) and of emptying them when recording stops. Each log test records readings, updates
 * the log, records one newer reading and updates again. It then reads the file back through
 * PhoneTest.Lines and expects exactly one added line. Times are written as dd/MM/yyyy HH:mm:ss.fff
 * tt.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Lumia.Sense;
using SenseTestApplication;
using SenseTestApplication.Model;
using Windows.Devices.Geolocation;
using Xunit;

namespace SenseApp.Tests
{
    public class LogTests : PhoneTest
    {
        /// <summary>
        /// The latest day of the last week whose day of the month is after the 12th, where a log
        /// read back as month/day fails; yesterday when there is none.
        /// </summary>
        private static DateTime DayAfterThe12th()
        {
            // On the 10th, days 9 down to 2 are all 12 or less, so yesterday is returned; on the
            // 3rd, three days back reaches the end of the previous month, which is returned.
            for (int i = 1; i <= 8; i++)
            {
                if (DateTime.Today.AddDays(-i).Day > 12)
                {
                    return DateTime.Today.AddDays(-i);
                }
            }
            return DateTime.Today.AddDays(-1);
        }

        [Fact]
        public async Task ActivityLogIsCreatedAndAppendsOnlyReadingsNewerThanItsLastLine()
        {
            DateTime day = DayAfterThe12th();
            // Sixteen hours before midnight is 08:00 the day before, so the log starts with a
            // reading from before the chosen day.
            SenseRecorder.Record(new ActivityMonitorReading(day.AddHours(-16), Activity.Walking));
            SenseRecorder.Record(new ActivityMonitorReading(day.AddHours(9), Activity.Stationary));
            var activity = ActivityViewModel.GetInstance();
            await activity.Initialize();

            // There is no activity.txt yet.
            await activity.UpdateActivityDataFile();
            // The first update wrote both earlier readings, so the second must add only this
            // Running one, making three lines.
            SenseRecorder.Record(new ActivityMonitorReading(day.AddHours(10), Activity.Running));
            await activity.UpdateActivityDataFile();

            string[] lines = Lines("activity.txt");
            Assert.Equal(3, lines.Length);
            Assert.Equal(day.AddHours(-16).ToString("dd/MM/yyyy HH:mm:ss.fff tt", CultureInfo.InvariantCulture) + ",Walking", lines[0]);
            Assert.Equal(day.AddHours(10).ToString("dd/MM/yyyy HH:mm:ss.fff tt", CultureInfo.InvariantCulture) + ",Running", lines[2]);
        }

        [Fact]
        public async Task PlacesLogAppendsOnlyVisitsNewerThanItsLastLine()
        {
            DateTime day = DayAfterThe12th();
            var home = new BasicGeoposition { Latitude = 60.17, Longitude = 24.94 };
            var work = new BasicGeoposition { Latitude = 60.2, Longitude = 24.9 };
            // Home is recorded twice under id 1, and the Home line is expected to show
            // TotalVisitCount = 2.
            SenseRecorder.Record(new Place(1, PlaceKind.Home, home, 50, day.AddHours(-16), TimeSpan.FromHours(9)));
            SenseRecorder.Record(new Place(2, PlaceKind.Work, work, 80, day.AddHours(9), TimeSpan.FromHours(8)));
            SenseRecorder.Record(new Place(1, PlaceKind.Home, home, 50, day.AddHours(18), TimeSpan.FromHours(5)));
            var maps = new MapsModel();
            await maps.Init();

            await maps.UpdatePlacesLogFile();
            // This Work visit at 23:30 is newer than the log's last line and becomes the fourth
            // line.
            SenseRecorder.Record(new Place(2, PlaceKind.Work, work, 80, day.AddHours(23.5), TimeSpan.FromMinutes(20)));
            await maps.UpdatePlacesLogFile();

            string[] lines = Lines("places.txt");
            Assert.Equal(4, lines.Length);
            Assert.StartsWith(day.AddHours(-16).ToString("dd/MM/yyyy HH:mm:ss.fff tt", CultureInfo.InvariantCulture) + ", Place = Home", lines[0]);
            Assert.Contains("TotalVisitCount = 2", lines[0]);
            Assert.StartsWith(day.AddHours(23.5).ToString("dd/MM/yyyy HH:mm:ss.fff tt", CultureInfo.InvariantCulture) + ", Place = Work", lines[3]);
        }

        [Fact]
        public async Task StepLogAppendsOnlyReadingsNewerThanItsLastLine()
        {
            // 10:00 two days ago; the next reading, 14 hours later, is at midnight yesterday, and
            // the appended one is at 10:00 yesterday.
            DateTimeOffset first = DateTime.Today.AddDays(-2).AddHours(10);
            Steps(first, 6000, 150);
            Steps(first.AddHours(14), 8000, 400);
            var steps = StepViewModel.GetInstance();
            await steps.Initialize();
            await steps.UpdateStepDataFile();

            Steps(first.AddDays(1), 9000, 400);
            await steps.UpdateStepDataFile();

            string[] lines = Lines("stepdata.txt");
            Assert.Equal(3, lines.Length);
            // Steps gives 9000 walk steps a time of 9000/2 = 4500 s (01:15:00) and 400 run steps
            // 400/3 = 133 s by integer division (00:02:13); the line holds run steps, run time,
            // walk steps and then walk time.
            Assert.Equal(first.AddDays(1).ToString("dd/MM/yyyy HH:mm:ss.fff tt", CultureInfo.InvariantCulture) + ",400,00:02:13,9000,01:15:00", lines[2]);
        }

        [Fact]
        public async Task StoppingTheRecordingEmptiesTheLogs()
        {
            SenseTestAppSettings.GetInstance().SetAppRecordData(true);
            // Recording is on and the files exist before the view models initialize, and the test
            // expects that to fill both logs.
            SenseTestAppSettings.GetInstance().CreateStepActivityFiles();
            Steps(DateTimeOffset.Now.AddHours(-1), 100, 0);
            SenseRecorder.Record(new ActivityMonitorReading(DateTimeOffset.Now.AddHours(-1), Activity.Walking));
            await StepViewModel.GetInstance().Initialize();
            await ActivityViewModel.GetInstance().Initialize();
            Assert.NotEmpty(Lines("stepdata.txt"));
            Assert.NotEmpty(Lines("activity.txt"));

            // What the recording setting does when the user stops the recording.
            SenseTestAppSettings.GetInstance().SetAppRecordData(false);
            SenseTestAppSettings.GetInstance().SetActivationDate(DateTime.Now.Date.Ticks);
            SenseTestAppSettings.GetInstance().CreateStepActivityFiles();

            Assert.False(SenseTestAppSettings.GetInstance().GetAppRecordData());
            // Lines opens each file with FileMode.Open, so these asserts also require each file to
            // still exist, now with no lines.
            Assert.Empty(Lines("stepdata.txt"));
            Assert.Empty(Lines("activity.txt"));
            // The feedback log is emptied along with the step and activity logs.
            Assert.Empty(Lines("activityfeedback.txt"));
        }
    }
}
