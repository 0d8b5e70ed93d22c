/*
 * Shows one day of activity as a vertical bar chart, alongside hourly walking and running step
 * counts. OnNavigatedTo stores the date from the query string. On Loaded the page obtains and
 * activates the default ActivityMonitor and StepCounter, then UpdateScreenAsync rebuilds two
 * stacked panels: 24 hour rows in TimePanel and coloured activity blocks in ActivityPanel. In both
 * panels, heights are minutes multiplied by the current pixels-per-minute zoom factor. Zoom cycles
 * that factor and redraws, Save writes a JPEG snapshot of ActivityGrid, and every Sense call goes
 * through CallSenseApiAsync, which turns exceptions into an error message and a bool.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Threading.Tasks;
using Windows.Phone.Speech.Synthesis;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lumia.Sense;
using System.Windows.Shapes;
using System.IO.IsolatedStorage;
using System.IO;

namespace SenseTestApplication.UserControl
{
    public partial class ActivityVisualizer : PhoneApplicationPage
    {
        /// <summary>
        /// Extra multiplier applied to every height and scroll offset; at 1.0 the zoom factor alone
        /// sets pixels per minute.
        /// </summary>
        private const double BASE_DRAW_SCALE = 1.0;
        private const double ACTIVITY_BAR_WIDTH = 200;
        /// <summary>
        /// Fill colour for each activity mode's block; a mode missing here would throw
        /// KeyNotFoundException when looked up.
        /// </summary>
        private static readonly Dictionary<Lumia.Sense.Activity, Color> ACTIVITY_COLORS = new Dictionary<Lumia.Sense.Activity, Color>()
        {
            { Lumia.Sense.Activity.Walking, Colors.Gray },
            { Lumia.Sense.Activity.Stationary, Colors.LightGray },
            { Lumia.Sense.Activity.Running, Colors.Orange },
            { Lumia.Sense.Activity.InVehicle, Colors.Green },
            { Lumia.Sense.Activity.Biking, Colors.Red },
            { Lumia.Sense.Activity.Jumping, Colors.Yellow },
            { Lumia.Sense.Activity.DegradedGpsAccuracy, Colors.Magenta },
            { Lumia.Sense.Activity.Unknown, Colors.Brown },
            { Lumia.Sense.Activity.Idle, Colors.DarkGray },
            { Lumia.Sense.Activity.Moving, Colors.Purple }
        };
        /// <summary>
        /// Pixels per minute for each zoom step, so a whole day is 1440, 17280 or 86400 pixels
        /// tall.
        /// </summary>
        private static readonly double[] ZOOM_LEVELS = { BASE_DRAW_SCALE, 12, 60 };
        private ActivityMonitor _activityMonitor = null;
        private StepCounter _stepCounter = null;
        /// <summary>
        /// Index into ZOOM_LEVELS; index 0 is the only level at which saving is allowed.
        /// </summary>
        private int _currentZoomLevel = 0;
        private string activityDate;

        public ActivityVisualizer()
        {
            InitializeComponent();
            this.Loaded += ActivityVisualizer_Loaded;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Leaves activityDate null if the key is absent, and Convert.ToDateTime(null) then
            // yields DateTime.MinValue.
            NavigationContext.QueryString.TryGetValue("activityDate", out activityDate);
        }

        async private void ActivityVisualizer_Loaded(object sender, RoutedEventArgs e)
        {
            if (await Initialize())
            {
                // The results of both activation calls are ignored, so the screen is drawn even if
                // activation failed.
                await CallSenseApiAsync(async () =>
                {
                    await _activityMonitor.ActivateAsync();
                });
                await CallSenseApiAsync(async () =>
                {
                    await _stepCounter.ActivateAsync();
                });
                await UpdateScreenAsync();
            }
        }

        /// <summary>
        /// Creates each Sense object only once and stops at the first failure; anything already
        /// obtained is kept, so a later call skips it.
        /// </summary>
        async private Task<bool> Initialize()
        {
            if (_activityMonitor == null)
            {
                if (await CallSenseApiAsync(async () =>
                {
                    _activityMonitor = await ActivityMonitor.GetDefaultAsync();
                }) == false)
                {
                    return false;
                }
            }
            if (_stepCounter == null)
            {
                if (await CallSenseApiAsync(async () =>
                {
                    _stepCounter = await StepCounter.GetDefaultAsync();
                }) == false)
                {
                    return false;
                }
            }
            return true;
        }

        async private Task UpdateScreenAsync()
        {
            // Zoom stays off until this redraw ends, so two redraws never interleave.
            ZoomButton.IsEnabled = false;
            actTextBlock.Text = "Activity on " + Convert.ToDateTime(activityDate).ToString("dd/MM/yyyy");
            ActivityPanel.Children.Clear();
            TimePanel.Children.Clear();
            ZoomLabel.Text = ZOOM_LEVELS[_currentZoomLevel] + " pixel(s) per minute";

            DateTime fromDateActivity = Convert.ToDateTime(activityDate).Date;
            DateTime end = fromDateActivity.AddDays(1.0);
            // For today the chart and step ranges stop at the current time instead of the
            // following midnight.
            if (fromDateActivity.Date == DateTime.Now.Date)
            {
                end = DateTime.Now;
            }

            for (int i = 0; i < 24; i++)
            {
                Grid grid = new Grid();
                StepCount steps = null;
                try
                {
                    DateTime ts = fromDateActivity.Date + TimeSpan.FromHours(i);
                    TimeSpan dur = TimeSpan.FromHours(1);
                    // Clips the last hour to end; at 10:30 today, hour 10 asks for 30 minutes,
                    // while later hours get a negative duration.
                    if ((ts + dur) > end)
                    {
                        dur = end - ts;
                    }
                    // Any exception here is swallowed, leaving steps null so that row shows only
                    // the hour label.
                    steps = await _stepCounter.GetStepCountForRangeAsync(ts, dur);
                }
                catch (Exception)
                {
                }
                TextBlock hourText = new TextBlock();
                // One hour's height at the current zoom, so the hour rows line up with the
                // activity blocks beside them.
                hourText.Height = ZOOM_LEVELS[_currentZoomLevel] * 60 * BASE_DRAW_SCALE;
                hourText.FontSize = 14;
                if (steps != null)
                {
                    hourText.Text = string.Format("{0:00}:00\n{1}/{2}",
                        i, steps.WalkingStepCount, steps.RunningStepCount
                    );
                }
                else
                {
                    hourText.Text = string.Format("{0:00}:00", i);
                }
                hourText.VerticalAlignment = VerticalAlignment.Top;
                grid.Children.Add(hourText);
                Rectangle bar = new Rectangle();
                bar.Width = ACTIVITY_BAR_WIDTH;
                // A thin gray line at the top of each row acts as the hour gridline.
                bar.Height = 0.5;
                bar.Fill = new SolidColorBrush(Colors.Gray);
                bar.VerticalAlignment = VerticalAlignment.Top;
                grid.Children.Add(bar);
                TimePanel.Children.Add(grid);
            }

            IList<ActivityMonitorReading> activities = null;
            if (await CallSenseApiAsync(async () =>
            {
                activities = await _activityMonitor.GetActivityHistoryAsync(fromDateActivity.Date, TimeSpan.FromDays(1));
            }))
            {
                // With fewer than two readings no blocks are drawn at all, though scrolling still
                // happens.
                if (activities != null && activities.Count >= 2)
                {
                    ActivityMonitorReading prevActivity = activities[0];
                    // A transparent spacer fills the time from midnight to the first reading, so
                    // later blocks start at the right height.
                    if (prevActivity.Timestamp > fromDateActivity.Date)
                    {
                        AppendActivityBarBlock(Colors.Transparent, prevActivity.Timestamp - fromDateActivity.Date);
                    }
                    for (int i = 1; i < activities.Count; i++)
                    {
                        ActivityMonitorReading activity = activities[i];
                        TimeSpan delta = activity.Timestamp - prevActivity.Timestamp;
                        // A reading that began before midnight is drawn only from midnight on; for
                        // example, 23:50 followed by 00:20 gives 30 minutes minus 10, which is 20.
                        if (prevActivity.Timestamp < fromDateActivity.Date)
                        {
                           delta -= (fromDateActivity.Date - prevActivity.Timestamp);
                        }
                        // ACTIVITY_COLORS has an entry for every mode the monitor returns.
                        AppendActivityBarBlock(ACTIVITY_COLORS[prevActivity.Mode], delta);
                        prevActivity = activity;
                    }
                    // The last reading is assumed to last until end, which is midnight next day or
                    // now.
                    AppendActivityBarBlock(ACTIVITY_COLORS[prevActivity.Mode], end - prevActivity.Timestamp);
                }
                ActivityScroller.UpdateLayout();//force the scroll viewer to know the length of the bar graph
                // Scrolls so the end of the chart sits 400 pixels below the top; today at 10:30
                // with zoom 1 gives 630 − 400 = 230.
                double goToCoord = ZOOM_LEVELS[_currentZoomLevel] * (end - fromDateActivity).TotalMinutes * BASE_DRAW_SCALE - 400;
                if (goToCoord < 0)
                {
                    goToCoord = 0;
                }
                ActivityScroller.ScrollToVerticalOffset(goToCoord);
            }
            else
            {
                MessageBox.Show("Failed to fetch activities");
            }
            ZoomButton.IsEnabled = true;
        }

        private void SaveActivityGraph()
        {
            // A timestamp down to the second names each file, so saves made at least a second
            // apart do not overwrite each other.
            string fileName = "Activity" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
            // Renders ActivityGrid's current visual tree into a bitmap at its laid-out size.
            var bitmap = new WriteableBitmap(ActivityGrid, null);

            using (var isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var stream = new IsolatedStorageFileStream(fileName, FileMode.Create, isoFile))
                {
                    // Writes at full size with orientation 0 and quality 100.
                    bitmap.SaveJpeg(stream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 100);
                }
            }

            bitmap = null;
            MessageBox.Show("One image saved", "", MessageBoxButton.OK);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Saving is allowed only at the first zoom level; otherwise the user is told which
            // level to pick.
            if (_currentZoomLevel == 0)
            {
                SaveActivityGraph();
            }
            else
            {
                MessageBox.Show("Please select Zoom level " + ZOOM_LEVELS[0] +" to save image");
            }
        }

        async private void ZoomButton_Click(object sender, RoutedEventArgs e)
        {
            // Cycles 0 → 1 → 2 → 0 through ZOOM_LEVELS before redrawing everything.
            _currentZoomLevel = (_currentZoomLevel + 1) % ZOOM_LEVELS.Length;
            await UpdateScreenAsync();
        }

        private void AppendActivityBarBlock(Color color, TimeSpan activityLength)
        {
            Rectangle currentActivity = new Rectangle();
            currentActivity.Width = ACTIVITY_BAR_WIDTH;
            // Height is minutes times zoom times base scale; a 30-minute reading at zoom 12 is 360
            // pixels tall.
            currentActivity.Height = ZOOM_LEVELS[_currentZoomLevel] * activityLength.TotalMinutes * BASE_DRAW_SCALE;
            currentActivity.Fill = new SolidColorBrush(color);
            ActivityPanel.Children.Add(currentActivity);
        }

        /// <summary>Calls the given Lumia Sense action asynchronously, showing an error message if an exception occurs.</summary>
        /// <param name="action">The action to call.</param>
        /// <returns>True, if the call succeeded; otherwise false.</returns>
        private async Task<bool> CallSenseApiAsync(Func<Task> action)
        {
            // The exception is kept and handled after the try/catch, so the error dialog is
            // awaited outside the catch block.
            Exception callException = null;

            try
            {
                await action();
            }
            catch (Exception e)
            {
                callException = e;
            }

            if (callException != null)
            {
                // Maps the HResult to a Sense error code for the message; the message is shown for
                // every failure, including the two tolerated ones.
                await SenseTestApplication.Content.Error.ShowErrorMessage((int)SenseHelper.GetSenseError(callException.HResult));

                // Handle the exception if it was an expected ones related to enablement.
                if (((uint)Lumia.Sense.SenseErrors.BlockedByLocationMode == (uint)callException.HResult) ||
                    ((uint)Lumia.Sense.SenseErrors.BlockedByPrivacySettings == (uint)callException.HResult)
                    )
                {
                    // Location-mode and privacy blocks count as success, so callers carry on after
                    // the user has seen the message.
                    return true;
                }

                // Some other problem.
                return false;
            }

            return true;
        }
    } // public partial class ActivityVisualizer : PhoneApplicationPage
} // namespace
