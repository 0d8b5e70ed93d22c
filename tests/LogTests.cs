using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading.Tasks;
using Lumia.Sense;
using SenseTestApplication;
using SenseTestApplication.Model;
using Windows.Devices.Geolocation;
using Xunit;

namespace SenseApp.Tests
{
    /// <summary>
    /// The data logs, written as the phone's culture would write them.
    /// </summary>
    public class LogTests : PhoneTest, IDisposable
    {
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

        public LogTests()
        {
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
        }

        /// <summary>
        /// The latest day of the last week whose day of the month is after the 12th, where a log
        /// read back as month/day fails; yesterday when there is none.
        /// </summary>
        private static DateTime DayAfterThe12th()
        {
            for (int i = 1; i <= 8; i++)
            {
                if (DateTime.Today.AddDays(-i).Day > 12)
                {
                    return DateTime.Today.AddDays(-i);
                }
            }
            return DateTime.Today.AddDays(-1);
        }

        private static string[] Lines(string file)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var reader = new StreamReader(new IsolatedStorageFileStream(file, FileMode.Open, store)))
            {
                return reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public async Task ActivityLogAppendsAgainOnlyTheReadingsOfItsLastDay()
        {
            DateTime day = DayAfterThe12th();
            SenseRecorder.Record(new ActivityMonitorReading(day.AddHours(-16), Activity.Walking));
            SenseRecorder.Record(new ActivityMonitorReading(day.AddHours(9), Activity.Stationary));
            SenseRecorder.Record(new ActivityMonitorReading(day.AddHours(10), Activity.Running));
            SenseTestAppSettings.GetInstance().CreateStepAcitivityFiles();
            var activity = ActivityViewModel.GetInstance();
            await activity.Initialize();

            await activity.UpdateActivityDataFile();
            await activity.UpdateActivityDataFile();

            string[] lines = Lines("activity.txt");
            Assert.Equal(5, lines.Length);
            Assert.Equal(day.AddHours(-16).ToString("dd/MM/yyyy HH:mm:ss.fff tt", CultureInfo.InvariantCulture) + ",Walking", lines[0]);
            Assert.Equal(lines.Skip(1).Take(2), lines.Skip(3));
        }

        [Fact]
        public async Task PlacesLogAppendsAgainOnlyTheVisitsOfItsLastDay()
        {
            DateTime day = DayAfterThe12th();
            var home = new BasicGeoposition { Latitude = 60.17, Longitude = 24.94 };
            SenseRecorder.Record(new Place(1, PlaceKind.Home, home, 50, day.AddHours(-16), TimeSpan.FromHours(9)));
            SenseRecorder.Record(new Place(2, PlaceKind.Work, new BasicGeoposition { Latitude = 60.2, Longitude = 24.9 }, 80, day.AddHours(9), TimeSpan.FromHours(8)));
            SenseRecorder.Record(new Place(1, PlaceKind.Home, home, 50, day.AddHours(18), TimeSpan.FromHours(5)));
            var maps = new MapsModel();
            await maps.Init();

            await maps.UpdatePlacesLogFile();
            await maps.UpdatePlacesLogFile();

            string[] lines = Lines("places.txt");
            Assert.Equal(5, lines.Length);
            Assert.StartsWith(day.AddHours(-16).ToString("dd/MM/yyyy HH:mm:ss.fff tt", CultureInfo.InvariantCulture) + ", Place = Home", lines[0]);
            Assert.Contains("TotalVisitCount = 2", lines[0]);
            Assert.Equal(lines.Skip(1).Take(2), lines.Skip(3));
        }
    }
}
