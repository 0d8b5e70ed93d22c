/*
 * Shows the places recorded for one chosen day as icons and pins on a map, with buttons to step
 * between days and a history summary. onForeground runs Initialize and then updates the places log
 * file through the view model. Initialize sets up the view model, binds it, starts a position
 * watcher and draws the places for _currentDate. Each day button and the history button first fill
 * _knownPlaceList and then call RenderPlaces, which redraws the map from that list. Overlapping
 * renders share the cts field, so a newer render cancels the pending address lookups of an older
 * one.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Lumia.Sense;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Maps.Services;
using SenseTestApplication.Model;

namespace SenseTestApplication.UserControl
{
    public partial class PlaceMonitor
    {
        private readonly MapsModel _viewModel;
        /// <summary>
        /// The day being shown. It starts at today and is moved only by the day buttons, while the
        /// history button leaves it unchanged.
        /// </summary>
        private DateTime _currentDate = DateTime.Today;
        /// <summary>
        /// Places that RenderPlaces draws. It must be assigned before RenderPlaces runs, because
        /// that method iterates over it.
        /// </summary>
        private IList<Place> _knownPlaceList;
        private GeoCoordinateWatcher _geoWatcher;

        private CancellationTokenSource cts = new CancellationTokenSource();

        public PlaceMonitor()
        {
            InitializeComponent();

            _viewModel = new MapsModel();
            // Label format is the weekday followed by the short date, for example "Monday
            // 3/2/2015" under a US culture. The day handlers build the label the same way.
            btCurrentDay.Content = _currentDate.DayOfWeek.ToString() + " " + _currentDate.Date.ToShortDateString();
        }

        private void PageLoaded(object sender, RoutedEventArgs e)
        {
        }

        public async void onForeground()
        {
            await Initialize();
            await _viewModel.UpdatePlacesLogFile();
        }

        private void PlacesMapLoaded(object sender, RoutedEventArgs e)
        {
            Microsoft.Phone.Maps.MapsSettings.ApplicationContext.ApplicationId = "YOUR_MAPS_APPLICATION_ID";
            Microsoft.Phone.Maps.MapsSettings.ApplicationContext.AuthenticationToken = "YOUR_MAPS_AUTHENTICATION_TOKEN";
        }

        private async Task Initialize()
        {
            await _viewModel.Init();
            // Any value other than -1 stops setup after showing the error message, so the
            // DataContext stays unset, no watcher is started and no places are drawn.
            if(_viewModel.GetSenseAppError() != -1)
            {
                await _viewModel.ShowErrorMessage();
                return;
            }

            DataContext = _viewModel;

            // The watcher is created only once, so later calls to Initialize reuse it and reapply
            // the threshold before starting it.
            if (null == _geoWatcher)
            {
                _geoWatcher = new GeoCoordinateWatcher(GeoPositionAccuracy.Default);
            }

            // The threshold is in metres, so a new position is reported only after the device
            // moves about 250 m.
            _geoWatcher.MovementThreshold = 250.0;
            _geoWatcher.PositionChanged += OnPositionChanged;
            _geoWatcher.Start();

            _knownPlaceList = await _viewModel.GetPlacesHistory(_currentDate.Date, 1);
            await RenderPlaces();
        }

        private void OnPositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> args)
        {
            // The map is centred only while the watcher is still initializing, so later movement
            // does not pull the map away from where the user has panned.
            if (GeoPositionStatus.Initializing == _geoWatcher.Status)
            {
                PlacesMap.Center = new GeoCoordinate(args.Position.Location.Latitude,
                                                     args.Position.Location.Longitude);
            }
        }
        private async Task RenderPlaces()
        {
            // Cancels the token used by the address lookups of any render still awaiting, then
            // creates a fresh source for this render.
            cts.Cancel();
            cts = new CancellationTokenSource();
            // Everything is cleared first, so the map shows only the current list and no markers
            // from the previous day remain.
            PlacesMap.MapElements.Clear();
            PlacesMap.Layers.Clear();
            MapLayer layer = new MapLayer();
            foreach (Place place in _knownPlaceList)
            {
                MapOverlay overlay1 = new MapOverlay();
                // Home and Work get 25-pixel icons, while Frequent and Known get 20-pixel dots.
                // Any other kind gets an overlay with no content, which still takes its
                // coordinate.
                if (place.Kind == PlaceKind.Home)
                {
                    overlay1.Content = new Image() { Source = new BitmapImage(new Uri("/Assets/Home.png", UriKind.RelativeOrAbsolute)), Height = 25, Width = 25 };
                }
                else if (place.Kind == PlaceKind.Work)
                {
                    overlay1.Content = new Image() { Source = new BitmapImage(new Uri("/Assets/Work.png", UriKind.RelativeOrAbsolute)), Height = 25, Width = 25 };
                }
                else if (place.Kind == PlaceKind.Frequent)
                {
                    overlay1.Content = new Image() { Source = new BitmapImage(new Uri("/Assets/poi_green.png", UriKind.RelativeOrAbsolute)), Height = 20, Width = 20 };
                }
                else if (place.Kind == PlaceKind.Known)
                {
                    overlay1.Content = new Image() { Source = new BitmapImage(new Uri("/Assets/poi_yellow.png", UriKind.RelativeOrAbsolute)), Height = 20, Width = 20 };
                }
                overlay1.GeoCoordinate = new GeoCoordinate(place.Position.Latitude, place.Position.Longitude);
                layer.Add(overlay1);

                // The address stays empty when the lookup fails or returns null, so the pin still
                // appears and shows only the kind.
                string houseNumberAndStreet = "";
                try
                {
                    var query = new ReverseGeocodeQuery
                    {
                        GeoCoordinate = new GeoCoordinate(place.Position.Latitude, place.Position.Longitude)
                    };

                    // Each place is awaited in turn, so the lookups run one after another rather
                    // than in parallel.
                    IList<MapLocation> locations = await query.SearchAsync(cts.Token);
                    if (null != locations)
                    {
                        houseNumberAndStreet = locations[0].Information.Address.Street + " " +
                                         locations[0].Information.Address.HouseNumber;
                    }
                }
                catch (Exception)
                {
                }

                MapOverlay overlay = new MapOverlay();
                overlay.Content = new PushPin
                {
                    Description = "Latitude = " + place.Position.Latitude + " \nLongitude = " +
                                  place.Position.Longitude + " \nPlace = " + place.Kind +
                                  "\nTimestamp = " +
                                  place.Timestamp.ToString("MMM dd yyyy HH:mm:ss",
                                                           System.Globalization.CultureInfo.InvariantCulture) +
                                  "\nLenghOfStay = " +
                                  place.LengthOfStay + "\nTotalLenghOfStay = " + place.TotalLengthOfStay +
                                  "\nTotalVisitCount = " + place.TotalVisitCount + "\n\n",

                    Address = place.Kind.ToString().ToUpper() + ", " + houseNumberAndStreet
                };
                // Anchors the pin at 15% of its width and at its bottom edge, so the pin's tip
                // sits on the coordinate.
                overlay.PositionOrigin = new Point(0.15, 1.0);
                overlay.GeoCoordinate = new GeoCoordinate(place.Position.Latitude, place.Position.Longitude);
                layer.Add(overlay);
            }
            // The layer is added only after the loop, so nothing from this render appears until
            // every lookup has finished or failed.
            PlacesMap.Layers.Add(layer);
        }

        private async void PreviousDayClicked(object sender, RoutedEventArgs e)
        {
            // Moves back one day and reloads that day's places. Only the current-day button and
            // the history button update the log file.
            _currentDate = _currentDate.AddDays(-1);
            btCurrentDay.Content = _currentDate.DayOfWeek.ToString() + " " + _currentDate.Date.ToShortDateString();
            _knownPlaceList = await _viewModel.GetPlacesHistory(_currentDate.Date, 1);
            await RenderPlaces();
        }

        private async void CurrentDayClicked(object sender, RoutedEventArgs e)
        {
            // Returns to today, redraws, and then updates the places log file like onForeground
            // does.
            _currentDate = DateTime.Today;
            btCurrentDay.Content = _currentDate.DayOfWeek.ToString() + " " + _currentDate.Date.ToShortDateString();
            _knownPlaceList = await _viewModel.GetPlacesHistory(_currentDate.Date, 1);
            await RenderPlaces();
            await _viewModel.UpdatePlacesLogFile();
        }
        private async void NextDayClicked(object sender, RoutedEventArgs e)
        {
            _currentDate = _currentDate.AddDays(1);
            btCurrentDay.Content = _currentDate.DayOfWeek.ToString() + " " + _currentDate.Date.ToShortDateString();
            _knownPlaceList = await _viewModel.GetPlacesHistory(_currentDate.Date, 1);
            await RenderPlaces();
        }

        private async void HistoryClicked(object sender, RoutedEventArgs e)
        {
            // Uses the same call as the day buttons, but starts ten days before today and passes
            // 10 as the second argument. The result replaces _knownPlaceList, so the map shows
            // this range until a day button is pressed.
            _knownPlaceList = await _viewModel.GetPlacesHistory(DateTime.Today.AddDays(-10), 10);
            await RenderPlaces();
            string txt = "";

            foreach (Place p in _knownPlaceList)
            {
                string s = p.Timestamp.ToString("MMM dd yyyy HH:mm:ss",
                                 System.Globalization.CultureInfo.InvariantCulture);

                // Adds one block per place, separated by a blank line, for example "Place = Home",
                // then the timestamp and the stay and visit figures.
                txt = txt + "Place = " + p.Kind + "\nTimestamp = " + s + "\nLenghOfStay = " +
                      p.LengthOfStay + "\nTotalLenghOfStay = " + p.TotalLengthOfStay + "\nTotalVisitCount = " +
                      p.TotalVisitCount +"\n\n";
            }

            // With an empty list nothing is appended, so the message box shows "No Places" instead
            // of a blank text.
            if (txt.Length == 0)
            {
                txt = "No Places";
            }
            // MessageBox.Show blocks until the user dismisses it, so the log file update runs
            // afterwards.
            MessageBox.Show(txt, "Places Summary", MessageBoxButton.OK);
            await _viewModel.UpdatePlacesLogFile();
        }

        private void FeedbackClicked(object sender, RoutedEventArgs e)
        {
            ((PhoneApplicationFrame)Application.Current.RootVisual).Navigate(
               new Uri("/UserControl/PlacesTracksFeedback.xaml?Description=No places detected", UriKind.Relative));
        }
    }
}
