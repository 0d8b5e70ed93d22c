/*
 * Wraps a TrackPointMonitor to load the route points recorded on one day. Initialize creates the
 * monitor only while none exists. It stores any failure as a Sense error code in _error, where -1
 * means no error, and ShowErrorMessage shows that stored code. RouteListForDay returns null until
 * initialization has succeeded.
 */
using Lumia.Sense;
using SenseTestApplication.Content;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SenseTestApplication.Model
{
    public class RouteViewModel : ModelBase

    {
        TrackPointMonitor _routeTracker;
        private int _error;

        public RouteViewModel()
        {
            _error = -1;
        }

        public async Task Initialize()
        {
            _error = -1;

            if (_routeTracker == null)
            {
                _error = await CallSenseApiAsync(InitializeRouteTrackerAsync);
            }
        }

        public int GetSenseAppError()
        {
            return _error;
        }

        public async Task<IList<TrackPoint>> RouteListForDay(DateTime date)
        {
            var startDate = date;
            var endDate = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
            IList<TrackPoint> result = null;

            if (_routeTracker != null)
            {
                // If this throws, result stays null, and the error code returned here is not
                // stored in _error.
                await CallSenseApiAsync(async () =>
                {
                    if (date == DateTime.Now.Date) // cannot use future endDate, or it will fail
                    {
                        // For today the span runs from midnight to now, so at 14:30 it covers 14.5
                        // hours.
                        result = await _routeTracker.GetTrackPointsAsync(startDate, DateTime.Now - DateTime.Now.Date);
                    }
                    else
                    {
                        result = await _routeTracker.GetTrackPointsAsync(startDate, endDate - startDate);
                    }
                });
            }

            return result;
        }

        private async Task<int> CallSenseApiAsync(Func<Task> action)
        {
            Exception exception = null;
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            if (exception != null)
            {
                // Maps the exception's HResult to a Sense error value; a call that does not throw
                // returns -1, the same no-error value the constructor sets.
                return (int)SenseHelper.GetSenseError(exception.HResult);
            }

            return -1;
        }

        public async Task ShowErrorMessage()
        {
            await Error.ShowErrorMessage(_error);
        }

        private async Task InitializeRouteTrackerAsync()
        {
            _routeTracker = await TrackPointMonitor.GetDefaultAsync();
        }
    }
}
