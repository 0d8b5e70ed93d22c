/*
 * Tests that the maps and route models return place visits and track points recorded through
 * SenseRecorder, and how records near a day's edges are counted. Each test records items at times
 * relative to today, initializes a model, then checks which timestamps come back. Visit is the
 * shared helper for place records.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lumia.Sense;
using SenseTestApplication;
using SenseTestApplication.Model;
using Windows.Devices.Geolocation;
using Xunit;

namespace SenseApp.Tests
{
    public class PlacesAndRoutesTests : PhoneTest
    {
        private static readonly BasicGeoposition Home = new BasicGeoposition { Latitude = 60.17, Longitude = 24.94 };

        /// <summary>
        /// Records a one-hour Home visit at the fixed Home position, so tests differ only by place
        /// id and start time.
        /// </summary>
        private static void Visit(uint id, DateTime time)
        {
            SenseRecorder.Record(new Place(id, PlaceKind.Home, Home, 50, time, TimeSpan.FromHours(1)));
        }

        [Fact]
        public async Task InitWithRecordingOnLogsThePlacesOfTheLastTenDays()
        {
            // The visits fall on both sides of the ten-day edge, and only two of the four are
            // expected to be written as lines.
            Visit(1, DateTime.Today.AddDays(-11));
            Visit(1, DateTime.Today.AddDays(-10).AddHours(8));
            Visit(1, DateTime.Today.AddDays(-1).AddHours(8));
            Visit(1, DateTime.Today.AddMinutes(1));
            SenseTestAppSettings.GetInstance().SetAppRecordData(true);

            await new MapsModel().Init();

            Assert.Equal(2, Lines("places.txt").Length);
        }

        [Fact]
        public async Task PlacesHistoryForOneDay()
        {
            DateTime day = DateTime.Today.AddDays(-2);
            // The 23:00 visit ends exactly at midnight and the next-day visit starts after the
            // day, so only the 9:00 and 18:00 visits are expected, in time order.
            Visit(1, day.AddHours(-1));
            Visit(2, day.AddHours(9));
            Visit(1, day.AddHours(18));
            Visit(2, day.AddDays(1).AddHours(9));
            var maps = new MapsModel();
            await maps.Init();

            var places = await maps.GetPlacesHistory(day, 1);

            Assert.Equal(new[] { day.AddHours(9), day.AddHours(18) }, places.Select(p => p.Timestamp.DateTime));
        }

        [Fact]
        public async Task RouteOfAPastDayStartsWithThePointInForceAtMidnight()
        {
            DateTime day = DateTime.Today.AddDays(-2);
            // Unlike places, the route keeps the 23:00 point from the evening before, since it is
            // still in force at midnight; the 01:00 point of the next day is left out.
            foreach (DateTime time in new[] { day.AddHours(-1), day.AddHours(8), day.AddHours(12), day.AddDays(1).AddHours(1) })
            {
                SenseRecorder.Record(new TrackPoint(1, Home, 30, time, TimeSpan.FromMinutes(20)));
            }
            var routes = new RouteViewModel();
            await routes.Initialize();

            var points = await routes.RouteListForDay(day);

            Assert.Equal(new[] { day.AddHours(-1), day.AddHours(8), day.AddHours(12) }, points.Select(p => p.Timestamp.DateTime));
        }
    }
}
