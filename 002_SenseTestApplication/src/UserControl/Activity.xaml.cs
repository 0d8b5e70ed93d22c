/*
 * A phone page control that shows the selected day's activity data from a shared view model, lets
 * the user step that day backward and forward, and reports summaries and details in message boxes.
 * On the first Loaded event it initializes the view model, binds it as the data context and starts
 * a one-second DispatcherTimer that asks the view model to refresh the activity data. The view
 * model can then start or stop that timer through its TimerEventGenerated event. The query
 * handlers disable the buttons and stop the timer while they await results, then re-enable both.
 * The selected day is held in _activityDate and handed to the view model before each day query.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SenseTestApplication.Model;
using Lumia.Sense;
using System.Threading.Tasks;

namespace SenseTestApplication.UserControl
{
    public partial class Activity
    {
        /// <summary>
        /// Shared view model obtained through GetInstance; the handlers still test it for null
        /// before using it.
        /// </summary>
        private ActivityViewModel _instance = ActivityViewModel.GetInstance();
        /// <summary>
        /// Makes PageLoaded initialize only once; it is set after Initialize returns, whether or
        /// not the view model reported an error.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Stays null until InitTimer runs, which is why every Start and Stop call checks it first.
        /// </summary>
        private DispatcherTimer _pollTimer;
        /// <summary>
        /// The day being viewed, kept as a date with no time part; navigation, detail and graphics
        /// handlers all read it.
        /// </summary>
        private DateTime _activityDate;


        public Activity()
        {
            InitializeComponent();
            // The timer does not exist yet, so this only disables the buttons until loading
            // finishes.
            DisableControlsAndTimer();
        }

        private async void PageLoaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded)
            {
                await Initialize();

                _isLoaded = true;
                EnableControlsAndTimer();
            }
        }

        private async Task Initialize()
        {
            // initialize the view model
           await _instance.Initialize();

            // Any value other than -1 is treated as an error: the message is shown and the method
            // returns before setting DataContext, the date or the timer.
            if (_instance.GetSenseAppError() != -1)
            {
                await _instance.ShowErrorMessage();
                return;
            }

            // initialize UI data context
            DataContext = _instance;

            // set activity date to today 
            _activityDate = System.DateTime.Now.Date;

            _instance.UpdateActivityDate(DateTime.Now.Date);

            // The timer starts ticking here, before the view model's start/stop event is
            // subscribed on the next line.
            InitTimer();
            _instance.TimerEventGenerated += OnTimerEventGenerated;
        }

        // event handler to start or stop timer in this UI
        private void OnTimerEventGenerated(object sender, bool status)
        {
            // Start or stop requests that arrive before InitTimer has run are ignored.
            if (_pollTimer != null)
            {
                if (status)
                {
                    _pollTimer.Start();
                }
                else
                {
                    _pollTimer.Stop();
                }
            }
        }

        private void InitTimer()
        {
            _pollTimer = new DispatcherTimer();
            _pollTimer.Interval = TimeSpan.FromSeconds(1);
            _pollTimer.Tick += OnTimerTick;
            _pollTimer.Start();
        }


        //  timer pop for 1 second interval
        private async void OnTimerTick(object sender, EventArgs args)
        {
            // The timer does not wait for this awaited update, so the next tick fires on schedule
            // even if the previous update is still running.
            if (_instance != null)
            {
                // update activity UI
                await _instance.UpdateActivity();

            }
        }

        // disable UI controls and timer
        private void DisableControlsAndTimer()
        {
            if (_pollTimer != null)
            {
                _pollTimer.Stop();

            }

            btActPreDay.IsEnabled = false;
            btActToday.IsEnabled = false;
            btActNextDay.IsEnabled = false;

            btActDetail.IsEnabled = false;
            btFitnessDetail.IsEnabled = false;
            btRestDetail.IsEnabled = false;
        }

        // enable UI controls and timer
        private void EnableControlsAndTimer()
        {
            if (_pollTimer != null)
            {
                _pollTimer.Start();
            }

            btActPreDay.IsEnabled = true;
            btActToday.IsEnabled = true;
            btActNextDay.IsEnabled = true;

            btActDetail.IsEnabled = true;
            btFitnessDetail.IsEnabled = true;
            btRestDetail.IsEnabled = true;
        }

        private async void btActPreDay_click(object sender, RoutedEventArgs e)
        {
            if (_instance != null)
            {
                // Stepping back has no lower limit; any earlier day can be requested.
                _activityDate = _activityDate.AddDays(-1);
                _instance.UpdateActivityDate(_activityDate);

                await ActivitySummaryForDayFromSensor(_activityDate);
            }
        }

        private async void btActToday_click(object sender, RoutedEventArgs e)
        {
            if (_instance != null)
            {
                _activityDate = System.DateTime.Now.Date;

                _instance.UpdateActivityDate(_activityDate);

                await ActivitySummaryForDayFromSensor(_activityDate);
            }
        }

        private async void btActNextDay_click(object sender, RoutedEventArgs e)
        {
            if (_instance != null)
            {
                // Forward navigation stops at today. If _activityDate is today, only the message
                // is shown; if it is yesterday, it advances to today.
                if(_activityDate.Date == System.DateTime.Now.Date)
                {
                    MessageBox.Show("No Data - future date");
                    return; 
                }

                _activityDate = _activityDate.AddDays(1);

                _instance.UpdateActivityDate(_activityDate);

                await ActivitySummaryForDayFromSensor(_activityDate);
            }
        }

        private async Task ActivitySummaryForDayFromSensor(DateTime date)
        {
            // The buttons and the timer stay off across all five awaited queries and the message
            // box below.
            DisableControlsAndTimer();

            // idle
            TimeSpan idle = await _instance.ActivitySummaryFromSensor(date, Lumia.Sense.Activity.Idle);

            // stationary
            TimeSpan stationary = await _instance.ActivitySummaryFromSensor(date, Lumia.Sense.Activity.Still);

            // walking
            TimeSpan walking = await _instance.ActivitySummaryFromSensor(date, Lumia.Sense.Activity.Walking);

            // running
            TimeSpan running = await _instance.ActivitySummaryFromSensor(date, Lumia.Sense.Activity.Running);

            // moving
            TimeSpan moving = await _instance.ActivitySummaryFromSensor(date, Lumia.Sense.Activity.Moving);


            string displayMsg = "";

            // Each TimeSpan uses its default format, so one and a half hours shows as 01:30:00.
            displayMsg += "idle time = " + idle.ToString()
                + "\nstationary time = " + stationary.ToString()
                + "\nwalk time = " + walking.ToString()
                + "\nrun time = " + running.ToString()
                + "\nmoving time = " + moving.ToString()
                + "\n\n";


            MessageBox.Show(displayMsg, "Activity Summary     " + date.ToLongDateString(), MessageBoxButton.OK);

            EnableControlsAndTimer();
        }

        private async void ActivityDetail_Click(object sender, RoutedEventArgs e)
        {
            if (_instance != null)
            {
                DisableControlsAndTimer();

                string dayMsg = await _instance.ActivityListForDay(_activityDate);

                // An empty result is replaced by placeholder text so the message box is never
                // blank.
                if (dayMsg.Length == 0)
                {
                    dayMsg = "No Activity Data";
                }

                MessageBox.Show(dayMsg, "Activity Summary, " + _activityDate.ToShortDateString(), MessageBoxButton.OK);

                EnableControlsAndTimer();
            }
        }

        private async void FitnessDetail_Click(object sender, RoutedEventArgs e)
        {
            if (_instance != null)
            {
                DisableControlsAndTimer();

                string dayMsg = await _instance.AnalyzeHistory(_activityDate);

                if (dayMsg.Length == 0)
                {
                    dayMsg = "No Fitness Data";
                }

                MessageBox.Show(dayMsg, "Fitness Detail, " + _activityDate.ToShortDateString(), MessageBoxButton.OK);

                EnableControlsAndTimer();
            }
        }

        private async void LastNight_Click(object sender, RoutedEventArgs e)
        {
            if (_instance != null)
            {
                DisableControlsAndTimer();

                // The previous day's activity list is checked first. If it is empty, the
                // placeholder is shown and RestSleepDetector is not called; otherwise its result
                // for _activityDate replaces the list.
                string dayMsg = await _instance.ActivityListForDay(_activityDate.AddDays(-1));

                if (dayMsg.Length == 0)
                {
                    dayMsg = "First Day, check tomorrow";
                }else
                {
                    dayMsg = await _instance.RestSleepDetector(_activityDate);

                }

                // The title spans from the day before the selected day to the selected day itself.
                MessageBox.Show(dayMsg, "Sleep Details " + _activityDate.AddDays(-1).ToShortDateString() + " - " + _activityDate.ToShortDateString(), MessageBoxButton.OK);

                EnableControlsAndTimer();
            }
        }

        /// <summary>
        /// This handler neither disables the controls nor stops the timer before navigating.
        /// </summary>
        private void GraphicsView_Click(object sender, RoutedEventArgs e)
        {

            (Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame).Navigate(new Uri("/UserControl/ActivityVisualizer.xaml?activityDate="+_activityDate, UriKind.Relative));
        }
    }
}
