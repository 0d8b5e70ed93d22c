using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using Lumia.Sense;
using SenseTestApplication.Model;
using System.Globalization;
using Microsoft.Phone.Maps.Controls;
using System.Device.Location;
using System.Threading.Tasks;


namespace SenseTestApplication.UserControl
{
    public partial class RouteActivity : System.Windows.Controls.UserControl
    {
        private const int MEAN_RADIUS = 6371; 
        private RouteViewModel _viewModel = null;
        private IList<TrackPoint> _routePoints;
        MapPolyline _routeLine = new MapPolyline();
        int _currentZoom;
        bool _circlePointsDrawn;
        DateTime _activeDay = DateTime.Today;
        bool _canReact;
        private Lumia.Sense.PlaceMonitor _placeMonitor = null;
        public RouteActivity()
        {
            InitializeComponent();
            UpdateCurrentDay();
        }
        /// <summary>
        /// Updates the day shown 
        /// </summary>
        private void UpdateCurrentDay()
        {
            Current.Content = _activeDay.DayOfWeek.ToString() + " "+_activeDay.Date.ToShortDateString();
        }

        /// <summary>
        /// Handler for page load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageLoaded(object sender, RoutedEventArgs e)
        {

        }
        //Async method to init when entering page
        public async void onForeground()
        {
            await Initialize();
        }
        /// <summary>
        /// Gets track points for given date
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private async Task RouteListForDay(DateTime date)
        {
            // The map is cleared before awaiting, so the previous day's route is not shown while
            // loading.
            MyMap.MapElements.Clear();
            MyMap.Layers.Clear();
            _routeLine.Path.Clear();
            IList<TrackPoint> points = await _viewModel.RouteListForDay(date.Date);
            // A load for another day started meanwhile, and its points are the ones to show.
            if (date.Date != _activeDay.Date)
            {
                return;
            }
            _routePoints = points;

            // Operations to remove points that are't actually from the date when TrackPoint NOT NULL
            if (_routePoints != null)
            {
                // The count check guards the index-0 access below.
                if (_routePoints.Count >= 1)
                {
                    // Case where day is not yet over and first track point is from old day
                    if (_routePoints[0].Timestamp.Date != _activeDay.Date)
                    {
                        // Only element 0 is checked, so at most one point is dropped.
                        _routePoints.RemoveAt(0);
                    }
                }
                // This can be true after the removal above, even if the service returned one
                // point.
                if (_routePoints.Count == 0)
                {
                    DetailsButton.IsEnabled = false;
                    DetailsButton.Content = "No data";
                }
                else
                {
                    DetailsButton.Content = "Show details";
                    DetailsButton.IsEnabled = true;

                    // Line to map
                    _routeLine.Path = new GeoCoordinateCollection();
                    // The path is built in reverse list order, the same order the details list
                    // uses.
                    foreach (TrackPoint point in _routePoints.AsEnumerable().Reverse()) 
                    {
                        GeoCoordinate geo = new GeoCoordinate(point.Position.Latitude, point.Position.Longitude);
                        _routeLine.Path.Add(geo);
                    }
                    // The map centres on list element 0, not on the first path vertex.
                    MyMap.Center = new GeoCoordinate(_routePoints[0].Position.Latitude, _routePoints[0].Position.Longitude);
                    MyMap.MapElements.Add(_routeLine);

                    // Points and their circles to layer
                    _circlePointsDrawn = false;
                    _canReact = true;
                    DrawDots();
                }
            }
            // Dead end with some error
            else
            {
                // _routePoints is null here. DrawDots relies on its null check.
                _canReact = true;
                DetailsButton.IsEnabled = false;
                DetailsButton.Content = "Error";
            }
        }
        /// <summary>
        /// if zoom level has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MyMaps_ZoomLevelChanged(object sender, MapZoomLevelChangedEventArgs e)
        {
            // check if zoom is actually changed
            if ((int)MyMap.ZoomLevel != _currentZoom)
            {
                DrawDots();
            }
        }

        /// <summary>
        /// Draw points, legacy when we had all points in same layer, current implementation used
        /// </summary>
        private void DrawDots()
        {
            // Zoom events that arrive before the first load finishes, or after a failed load, are
            // ignored.
            if (!_canReact || _routePoints == null)
            {
                return;
            }

            int oldZoom = _currentZoom;
            _currentZoom = (int)MyMap.ZoomLevel;

            // The layer is rebuilt only when the integer zoom crosses the 14 threshold, where
            // circles appear or vanish. Other zoom changes keep the cached layer.
            if (oldZoom > 14 && _currentZoom <= 14)
            {
                _circlePointsDrawn = false;
            }
            else if (oldZoom <= 14 && _currentZoom > 14)
            {
                _circlePointsDrawn = false;
            }

            // Return if we don't need to refresh our layer
            if (_circlePointsDrawn)
            {
                return;
            }
            _circlePointsDrawn = true;

            // Circles are MapElements, so clearing the elements removes them when zooming out. The
            // route line is then added back.
            MyMap.Layers.Clear();
            MyMap.MapElements.Clear();
            MyMap.MapElements.Add(_routeLine);
            var points_layer = new MapLayer();
            foreach (TrackPoint point in _routePoints) 
            {
                var ellipse = new Ellipse();
                var ellipse_size = 3;
                ellipse.Width = 2 * ellipse_size;
                ellipse.Height = 2 * ellipse_size;
                // A negative margin of half the 6 px size centres the dot on its coordinate.
                ellipse.Margin = new Thickness(-ellipse_size);
                ellipse.Fill = new SolidColorBrush(Colors.Green);
                GeoCoordinate geo = new GeoCoordinate(point.Position.Latitude, point.Position.Longitude);
                var overlay = new MapOverlay();
                overlay.Content = ellipse;
                overlay.GeoCoordinate = geo;
                points_layer.Add(overlay);
            }
            MyMap.Layers.Add(points_layer);

            // Display actual circle points if needed
            if ((int)MyMap.ZoomLevel > 14)
            {
                foreach (TrackPoint point in _routePoints)
                {
                    // Radius is divided by 1000 to match the kilometre distance that
                    // DrawCirclePoints expects.
                    DrawCirclePoints(point.Radius / 1000, point.Position.Latitude, point.Position.Longitude);
                }
            }

        }

        /// <summary>
        /// Draw circle around position with given radius (in kilometers)
        /// </summary>
        /// <param name="distance"></param>
        /// <param name="lat"></param>
        /// <param name="lon"></param>
        private void DrawCirclePoints(double distance, double lat, double lon)
        {
            // distance is in kilometres and MEAN_RADIUS is the Earth's mean radius in km, so d2r
            // is the angular distance in radians. For example, 0.05 km / 6371 gives about 7.85e-6
            // rad.
            double d2r = distance / MEAN_RADIUS; 
            double lat1 = toRad(lat);
            double lon1 = toRad(lon);

            MapPolyline circle = new MapPolyline();
            circle.StrokeColor = Colors.Cyan;
            circle.StrokeThickness = 1;
            //start from north and work clockwise
            for (int x = 0; x <= 360; x = x + 30)
            {
                double tc = toRad(x);
                // This is the great-circle destination formula: it gives the latitude reached by
                // going d2r from (lat1, lon1) along bearing tc.
                double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d2r) + Math.Cos(lat1) * Math.Sin(d2r) * Math.Cos(tc));
                // This gives the longitude for the same step. It uses lat2, so it must follow the
                // line above.
                double lon2 = lon1 + Math.Atan2(Math.Sin(tc) * Math.Sin(d2r) * Math.Cos(lat1), Math.Cos(d2r) - Math.Sin(lat1) * Math.Sin(lat2));
                circle.Path.Add(new GeoCoordinate(toDegree(lat2), toDegree(lon2)));
            }

            MyMap.MapElements.Add(circle);
        }

        private double toRad(double degree)
        {
            return (degree * Math.PI / 180);
        }

        private double toDegree(double rad)
        {
            return (rad * 180 / Math.PI);
        }
        /// <summary>
        /// Initilizes everything
        /// </summary>
        /// <returns></returns>
        private async Task Initialize()
        {
            // A new view model is created every time the page comes to the foreground.
            _viewModel = new RouteViewModel();
            await _viewModel.Initialize();
            // On an initialization error, the DataContext is not set and no route is loaded.
            if (_viewModel.GetSenseAppError() != (int)AppInitializationError.NONE)
            {
                await _viewModel.ShowErrorMessage();
            }
            else
            {

                DataContext = _viewModel;
                await RouteListForDay(_activeDay);
            }
        }
        /// <summary>
        /// Handler for changing to previous day
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void PreviousDayClicked(object sender, RoutedEventArgs e)
        {
            _activeDay = _activeDay.AddDays(-1);
            // The label is updated before the await, so it changes at once while the route loads.
            UpdateCurrentDay();
            await RouteListForDay(_activeDay);
        }
        /// <summary>
        /// Handler for changing to next day
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void NextDayClicked(object sender, RoutedEventArgs e)
        {
            _activeDay = _activeDay.AddDays(1);
            UpdateCurrentDay();
            await RouteListForDay(_activeDay);

        }
        /// <summary>
        /// Handler for clicking current day, will reload the route of the shown day
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void CurrentClicked(object sender, RoutedEventArgs e)
        {
            await RouteListForDay(_activeDay);


        }
        /// <summary>
        /// Handler for getting route activity details
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void DetailsClicked(object sender, RoutedEventArgs e)
        {
            string message = "";

            foreach (TrackPoint point in _routePoints.AsEnumerable().Reverse())
            {
                // InvariantCulture keeps month names and separators the same whatever the phone's
                // locale.
                message = message + "Time: " + point.Timestamp.ToString("MMM dd yyyy HH:mm:ss",CultureInfo.InvariantCulture);
                // Coordinates are rounded to 2 decimals, which is about 1 km of latitude.
                message = message + "\nLat: " + Math.Round(point.Position.Latitude,2);
                message = message + "\nLong: " + Math.Round(point.Position.Longitude,2);
                message = message + "\nAlt: " + point.Position.Altitude;
                message = message + "\nRad: " + point.Radius;
                message = message + "\nLengthOfStay: " + point.LengthOfStay;
                // Each point waits for its place lookup in turn before the message box is shown.
                string place = await GetPlace(point.Id);
                message = message + "\nPlace id: " + place + "\n\n";
            }
            MessageBox.Show(message, "Track Summary", MessageBoxButton.OK);
        }

        /// <summary>
        /// Gets place kind for given id
        /// </summary>
        /// <param name="placeId"></param>
        /// <returns></returns>
        private async Task<string> GetPlace(uint placeId)
        {
            Place place = null;

            String pId = "";
            // The monitor is created once and reused. If creation fails it stays null, place is
            // returned as an empty string, and creation is retried on the next call.
            if (this._placeMonitor == null)
            {
                await CallSenseApiAsync(async () =>
                {
                    this._placeMonitor = await Lumia.Sense.PlaceMonitor.GetDefaultAsync();
                });
            }
            if (this._placeMonitor != null)
            {
                await CallSenseApiAsync(async () =>
                {
                    place = await this._placeMonitor.GetKnownPlaceAsync(placeId);
                });
            }
            if (place != null)
            {
                pId = place.Kind.ToString();
            }
            return pId;
        }
        /// <summary>
        /// wrapper to handle sense api exceptions, works without this too, but here we can change the exception to error code if needed
        /// </summary>
        /// <param name="action"></param>
        /// <returns> 0 or error code</returns>
        public async Task<int> CallSenseApiAsync(Func<Task> action)
        {
            Exception ex = null;
            try
            {
                await action();
            }
            catch (Exception e)
            {
                ex = e;
            }

            if (ex != null)
            {
                // The +1 keeps every error code above 0, so an error that maps to enum value 0
                // still differs from success.
                return (int)SenseHelper.GetSenseError(ex.HResult) + 1;

            }
            return 0;
        }
    }
}
