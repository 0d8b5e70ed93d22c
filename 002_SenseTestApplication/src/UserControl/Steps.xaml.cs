/*
 * A user control that shows step counts from the shared StepViewModel for one selected day, lets
 * the user move between days, and polls the current reading once a second. On load, Initialize
 * runs once; it either shows the model's error or binds the model, loads today and starts the
 * timer. After that, the model can start or stop the timer through its TimerEventGenerated event.
 * Each button handler stops the timer and disables all buttons, awaits the model, then turns both
 * back on, so ticks and requests do not overlap. The selected day is kept in _stepsDate, which the
 * handlers and the tick both use.
 */
using Microsoft.Phone.Info;
using SenseTestApplication.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Windows.Storage;

namespace SenseTestApplication.UserControl
{
    public partial class StepActivity : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Stops Loaded from running initialization a second time if it fires again.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Only the Date part is compared, and live polling of the count happens only while this is
        /// today.
        /// </summary>
        private DateTime _stepsDate;
        /// <summary>
        /// Stays null until Initialize succeeds, which is why every user of it checks for null
        /// first.
        /// </summary>
        private DispatcherTimer _pollTimer;
        StepViewModel _instance = StepViewModel.GetInstance();
        public StepActivity()
        {
            InitializeComponent();
            // The timer does not exist yet, so this only disables the buttons until PageLoaded
            // finishes.
            DisableControlsAndTimer();
        }

        private async void PageLoaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded)
            {
                await Initialize();
                // This is set even when Initialize only showed an error, so setup is not tried
                // again on a later Loaded.
                _isLoaded = true;
                EnableControlsAndTimer();
            }
        }
        private async System.Threading.Tasks.Task Initialize()
        {
            if (_instance != null)
            {
                await _instance.Initialize();
              
                // A value of -1 means no error; any other value shows the model's message and
                // leaves the control unbound with no timer.
                if (_instance.GetSenseAppError() != -1)
                {
                    await _instance.ShowErrorMessage();
                }
                else
                {
                    this.DataContext = _instance;
                    // Init to today
                    _stepsDate = DateTime.Now;
                    // Today's totals are loaded before the timer starts ticking.
                    await _instance.UpdateStepsDate(DateTime.Now.Date);
                    InitTimer();
                    // The subscription is made after InitTimer, so the handler always finds
                    // _pollTimer set.
                    this._instance.TimerEventGenerated += new TimerEventGenerated(OnTimerEventGenerated);
                }
            }
        }

        void OnTimerEventGenerated(object sender, bool status)
        {
            // Status changes raised before the timer exists are ignored.
            if(_pollTimer != null)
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
        private async void OnTimerTick(object sender, EventArgs args)
        {
            // Past days keep the values they were loaded with; only today's view gets a fresh
            // reading on each tick.
            if ((_instance != null) && (_stepsDate.Date == DateTime.Now.Date))
            {
                await _instance.UpdateCurrentSteps();
            }
            // ApplicationCurrentMemoryUsage is in bytes, and integer division gives whole
            // kilobytes, so 2,560,000 becomes 2500 kb.
            tbMemUsage.Text = (DeviceStatus.ApplicationCurrentMemoryUsage / 1024).ToString() + " kb";
        }
        private async void PreviousDay_click(object sender, RoutedEventArgs e)
        {
            if (_instance != null)
            {
                DisableControlsAndTimer();
                // Nothing limits how far back this goes; the result depends on the data the model
                // returns for that day.
                _stepsDate = _stepsDate.AddDays(-1);
                await _instance.UpdateStepsDate(_stepsDate);
                EnableControlsAndTimer();
            }
        }
        private async void NextDay_click(object sender, RoutedEventArgs e)
        {
            if (_instance != null)
            {
                DisableControlsAndTimer();
                // Moving forward stops at today: the date stays the same and a message is shown
                // instead.
                if (_stepsDate.Date == DateTime.Now.Date)
                {
                    MessageBox.Show("No Data- future date");
                }
                else
                {
                    _stepsDate = _stepsDate.AddDays(1);
                    await _instance.UpdateStepsDate(_stepsDate);
                }
                EnableControlsAndTimer();
            }
        }
        /// <summary>
        /// Stopping the timer keeps a tick from calling UpdateCurrentSteps while a handler is
        /// awaiting the model.
        /// </summary>
        private void DisableControlsAndTimer()
        {
            if (_pollTimer != null)
            {
                _pollTimer.Stop();
            }
            btPrevDay.IsEnabled = false;
            btNextDay.IsEnabled = false;
            btFromSensor.IsEnabled = false;
            btStepsToday.IsEnabled = false;
            btTotalSteps.IsEnabled = false;
            btSensorDayDetails.IsEnabled = false;
        }
        /// <summary>
        /// The timer restarts even for past days; the tick then only updates the memory label.
        /// </summary>
        private void EnableControlsAndTimer()
        {
            if (_pollTimer != null)
            {
                _pollTimer.Start();
            }
            btPrevDay.IsEnabled = true;
            btNextDay.IsEnabled = true;
            btFromSensor.IsEnabled = true;
            btStepsToday.IsEnabled = true;
            btSensorDayDetails.IsEnabled = true;
            btTotalSteps.IsEnabled = true;
        }
        private async void StepsToday_Click(object sender, RoutedEventArgs e)
        {
            if (_instance != null)
            {
                DisableControlsAndTimer();
                // This keeps the time of day, but every comparison uses .Date only.
                _stepsDate = DateTime.Now;
                await _instance.UpdateStepsDate(_stepsDate);
                EnableControlsAndTimer();
            }
        }

        private void SensorReading_Click(object sender, RoutedEventArgs e)
        {
            if (_instance == null)
                return;
            DisableControlsAndTimer();
            string outText = "";
            // Shows the reading the model last stored, without asking for a new one.
            outText = "Walk steps = " + _instance.reading.WalkingStepCount + "\n" +
                      "Walk time = " + _instance.reading.WalkTime.ToString() + "\n" +
                      "Run steps = " + _instance.reading.RunningStepCount + "\n" +
                      "Run time = " + _instance.reading.RunTime.ToString() + "\n" +
                      "Timestamp = " + _instance.reading.Timestamp.DateTime.ToString() + "\n\n";
            MessageBox.Show(outText, "current sensor reading", MessageBoxButton.OK); 
            EnableControlsAndTimer();
        }
        private async void SensorDayDetails_Click(object sender, RoutedEventArgs e)
        {
            if (_instance != null)
            {
                DisableControlsAndTimer();
                string outText = "";
                outText = await _instance.GetDayDetailsFromSensor(_stepsDate);
                MessageBox.Show(outText, _stepsDate.ToLongDateString(), MessageBoxButton.OK);
                EnableControlsAndTimer();
            }
        }
        private async void LastHour_Click(object sender, RoutedEventArgs e)
        {
            if (_instance != null)
            {
                DisableControlsAndTimer();
                string outText = "";
                var lastHourReading = await _instance.GetLastHourSteps();
                // The current reading is refreshed after the older one is fetched, so the
                // difference runs up to now.
                await _instance.UpdateCurrentSteps();

                if (lastHourReading == null)
                {
                    outText = "Error: No Data";
                    MessageBox.Show(outText, _stepsDate.ToLongDateString(), MessageBoxButton.OK);
                }
                else if ((lastHourReading.RunningStepCount > _instance.reading.RunningStepCount) || 
                        (lastHourReading.WalkingStepCount > _instance.reading.WalkingStepCount))
                {
                        // A larger count an hour ago would give negative differences, so no
                        // figures are shown.
                        MessageBox.Show("Error: Current reading is Bad", "Last 1 hour", MessageBoxButton.OK); 
                }
                else
                {
                    // For example, a current walk count of 5200 and 4700 an hour ago gives 500
                    // walk steps.
                    outText = "Walk steps = " + (_instance.reading.WalkingStepCount - lastHourReading.WalkingStepCount) + "\n" +
                              "Walk time = " + (_instance.reading.WalkTime - lastHourReading.WalkTime).ToString() + "\n" +
                              "Run steps = " + (_instance.reading.RunningStepCount - lastHourReading.RunningStepCount) + "\n" +
                              "Run time = " + (_instance.reading.RunTime - lastHourReading.RunTime).ToString() + "\n\n";
                    MessageBox.Show(outText, "Last 1 hour", MessageBoxButton.OK);
                }
                EnableControlsAndTimer();
            }
        }
    }
}
