using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Maps.Services;
using Microsoft.Phone.Scheduler;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading.Tasks;
using Lumia.Sense;


namespace SenseTestApplication.Content
{
    class FetchData
    {
        StepCounter _stepCounter;
        ActivityMonitor _activityMonitor;
        ITrackPointMonitor _routeTracker;
        PlaceMonitor _placeMonitor;
        DispatcherTimer _timer;

        List<StepData> _stepDataList;
        List<ActivityData> _activityDataList;
        List<RouteData> _routeDataList;
        List<PlaceData> _placeDataHistoryList;
        List<PlaceData> _knownPlaceList;

        StepData _currentSteps;
        ActivityData _currentActivity;
        RouteData _currentRoute;
        PlaceData _currentPlace;

        private int _error = -1;

        private FetchData()
        {
            _error = -1;

            _currentSteps = new StepData();
            _currentActivity = new ActivityData();
            _activityDataList = new List<ActivityData>();
            _stepDataList = new List<StepData>();

            _currentPlace = new PlaceData();
            _placeDataHistoryList = new List<PlaceData>();
            _knownPlaceList = new List<PlaceData>();

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(2);
            _timer.Tick += OnTimerTick;
            _timer.Start();
        }

        public async Task Initialize()
        {
            if (_stepCounter == null)
            {
                _error = await CallSenseAsync(async () =>
                {
                    _stepCounter = await StepCounter.GetDefaultAsync();
                });
            }

            if (_activityMonitor == null)
            {
                _error = await CallSenseAsync(async () =>
                {
                    _activityMonitor = await ActivityMonitor.GetDefaultAsync();
                });

                if (_error == 0)
                {
                    _activityMonitor.Enabled = true;
                }
                else
                {
                    return;
                }
            }

            if (_placeMonitor == null)
            {
                _error = await CallSenseAsync(async () =>
                {
                    _placeMonitor = await PlaceMonitor.GetDefaultAsync();
                });
            }
        }

        // Handles error checking.
        public async Task<int> CallSenseAsync(Func<Task> action)
        {
            Exception exception = null;
            try
            {
                await action();
            }
            catch (Exception e)
            {
                exception = e;
            }

            return (exception == null)
                ? 0
                : (((int)SenseHelper.GetSenseError(exception.HResult)) + 1);
        }

        private async void OnTimerTick(object sender, EventArgs args)
        {
            await SyncData();
        }

        public async Task SyncData()
        {
            Deployment.Current.Dispatcher.BeginInvoke(async () => 
            {
                _currentSteps = ParseSteps(await GetCurrentSteps());
                _currentActivity = ParseActivity(await GetCurrentActivity());
                _currentRoute = ParseRoute(await GetCurrentRoute());

                ParseActivityHistory(await GetActivityHistory());
                ParseStepsHistory(await GetStepsHistory());

                ParseKnownPlaces(await GetKnownPlaces());
            });
        }

        StepData ParseSteps(StepCounterReading reading)
        {
            StepData data = new StepData();

            if (reading != null)
            {
                data.Time = reading.Timestamp;
                data.StepsRun = reading.RunningStepCount;
                data.TimeRun = reading.RunTime;
                data.StepsWalk = reading.WalkingStepCount;
                data.TimeWalk = reading.WalkTime;
            }

            return data;
        }

        ActivityData ParseActivity(ActivityMonitorReading reading)
        {
            ActivityData data = new ActivityData();

            if (reading != null)
            {
                data.Time = reading.Timestamp;
                data.Activity = reading.Mode;
            }

            return data;
        }

        RouteData ParseRoute(TrackPoint point)
        {
            RouteData data = new RouteData();

            if (point != null)
            {
                data.Duration = point.LengthOfStay;
                data.Location = point.Position;
                data.Radius = point.Radius;
                data.Time = point.Timestamp;
            }

            return data;
        }

        PlaceData ParsePlace(Place place)
        {
            PlaceData data = new PlaceData();

            if (place != null)
            {
                data.Id = place.Id;
                data.Kind = place.Kind;
                data.Position = place.Position;
                data.Radius = place.Radius;
            }

            return data;
        }

        void ParseStepsHistory(IList<StepCounterReading> stepList)
        {
            if (stepList == null)
            {
                return;
            }

            _stepDataList.Clear();
            foreach (StepCounterReading reading in stepList)
            {
                _stepDataList.Add(ParseSteps(reading));
            }
        }

        void ParseActivityHistory(IList<ActivityMonitorReading> activityList)
        {
            if (activityList == null)
            {
                return;
            }

            _activityDataList.Clear();
            foreach (ActivityMonitorReading reading in activityList)
            {
                _activityDataList.Add(ParseActivity(reading));
            }
        }

        void ParseRouteHistory(IList<TrackPoint> routeList)
        {
            foreach (TrackPoint point in routeList)
            {
                _routeDataList.Add(ParseRoute(point));
            }
        }

        void ParsePlaceHistory(IList<Place> places)
        {
            foreach (Place place in places)
            {
                _placeDataHistoryList.Add(ParsePlace(place));
            }
        }

        void ParseKnownPlaces(IList<Place> places)
        {
            if (places == null)
            {
                return;
            }

            _knownPlaceList.Clear();
            foreach (Place place in places)
            {
                _knownPlaceList.Add(ParsePlace(place));
            }
        }

        async Task<IList<StepCounterReading>> GetStepsHistory()
        {
            IList<StepCounterReading> result = null;

            if (_stepCounter != null)
            {
                await CallSenseAsync(async () =>
                {
                    DateTimeOffset tenDaysAgo = DateTime.Now - TimeSpan.FromDays(10);
                    result = await _stepCounter.GetStepCountHistoryAsync(tenDaysAgo, TimeSpan.FromDays(10));
                });
            }

            return result;
        }

        async Task<IList<ActivityMonitorReading>> GetActivityHistory()
        {
            IList<ActivityMonitorReading> result = null;

            if (_activityMonitor != null)
            {
                await CallSenseAsync(async () =>
                {
                    DateTimeOffset tenDaysAgo = DateTime.Now - TimeSpan.FromDays(10);
                    result = await _activityMonitor.GetActivityHistoryAsync(tenDaysAgo, TimeSpan.FromDays(10));
                });
            }

            return result;
        }

        async Task<IList<TrackPoint>> GetRouteHistory()
        {
            IList<TrackPoint> result = null;

            if (_routeTracker != null)
            {
                await CallSenseAsync(async () =>
                {
                    DateTimeOffset tenDaysAgo = DateTime.Now - TimeSpan.FromDays(10);
                    result = await _routeTracker.GetTrackPointsAsync(tenDaysAgo, TimeSpan.FromDays(10));
                });
            }

            return result;
        }

        async Task<IList<Place>> GetKnownPlaces()
        {
            IList<Place> result = null;

            if (_placeMonitor != null)
            {
                await CallSenseAsync(async () =>
                {
                   result = await _placeMonitor.GetKnownPlacesAsync();
                });
            }

            return result;
        }

        async Task<ActivityMonitorReading> GetCurrentActivity()
        {
            ActivityMonitorReading reading = null;

            if (_activityMonitor != null)
            {
                await CallSenseAsync(async () =>
                    {
                        reading = await _activityMonitor.GetCurrentReadingAsync();
                    });
            }

            return reading;
        }

        async Task<StepCounterReading> GetCurrentSteps()
        {
            StepCounterReading reading = null;

            if (_stepCounter != null)
            {
                await CallSenseAsync(async () =>
                {
                    reading = await _stepCounter.GetCurrentReadingAsync();
                });
            }

            return reading;
        }

        async Task<TrackPoint> GetCurrentRoute()
        {
            TrackPoint reading = null;

            if (_routeTracker != null)
            {
                await CallSenseAsync(async () =>
                {
                    reading = await _routeTracker.GetPointAtAsync(DateTime.Now);
                });
            }

            return reading;
        }
    }
}
