/*
 * Reads the Lumia Sense activity monitor and step counter and turns the readings into display
 * properties, text summaries and a local log. The class is a single instance. Initialize must run
 * first: it creates and enables the activity monitor, which every history query depends on. After
 * that it may append new readings to an activity log in isolated storage, as does OnForeGround.
 * Every Sense call goes through CallSenseApiAsync, which turns exceptions into an integer code
 * where -1 means success. The sleep and rest helpers work on TimeSpan times of day taken from
 * reading timestamps rather than on full dates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading.Tasks;
using Lumia.Sense;
using Windows.Networking.Connectivity;
using Windows.UI.Core;
using SenseTestApplication.Content;

namespace SenseTestApplication.Model
{
    /// <summary>
    /// Singleton view model that raises property-change notifications through ModelBase. The same
    /// instance holds the Sense monitor, the step counter and the last error code for all callers.
    /// </summary>
    public class ActivityViewModel : ModelBase
    {
        /// <summary>
        /// Name of the isolated-storage log file. Each line holds a timestamp and an activity mode,
        /// separated by a comma.
        /// </summary>
        string ACTIVITYFILE = "activity.txt";
        /// <summary>
        /// Created when the type is initialised. The constructor is private, so GetInstance is the
        /// only way to reach an instance.
        /// </summary>
        private static ActivityViewModel _instance = new ActivityViewModel();
        /// <summary>
        /// Metres per step, used to turn step counts into kilometres. For example, 1000 steps ×
        /// 0.762 / 1000 gives 0.762, which prints as "0.8".
        /// </summary>
        private double STEP_LENGTH = 0.762;
        /// <summary>
        /// Number of days of history that UpdateActivityDataFile asks for, counting back from now.
        /// </summary>
        private int NUM_HISTORY_DAYS = 10;
        /// <summary>
        /// Interval in minutes used to pick the later sampling time for the end-of-walk step count
        /// in AnalyzeHistory.
        /// </summary>
        private int STEP_COUNTER_SAVE_INTERVAL = 5;
        // Minimum steps count to define whether actual movement (walk or run) is happening or
        // the phone is still
        private uint MIN_MOVEMENT_STEPS_THRESHOLD = 250;
        private uint DISPLAY_STEPS_GRANULARITY = 50; // display steps as a multiple of (steps granularity)
        private int MIN_ACTIVITY_DURATION = 10; // Minimum duration of walk/run
        private int MIN_STOP_DURATION = 5; // Minimum duration of stop
        /// <summary>
        /// Created lazily on the first AnalyzeHistory call and reused afterwards.
        /// </summary>
        private StepCounter _stepCounter = null;
        /// <summary>
        /// Null until Initialize obtains it, and every history method checks it first. It is
        /// public, so other code can replace it.
        /// </summary>
        public ActivityMonitor _activityMonitor;
        private string _currentActivity;
        private string _currentActivityTime;
        private string _acitivityDate;
        /// <summary>
        /// Set only after Initialize has obtained and enabled the monitor. OnForeGround checks it
        /// so that it never logs before initialisation.
        /// </summary>
        private bool _initDone = false;
        /// <summary>
        /// Built from the stored activation value, which is treated as DateTime ticks.
        /// </summary>
        private DateTime _installedDate;
        private int _error = -1;  //-1 means OK

        /// <summary>
        /// Raised with true on entering the foreground and false on entering the background.
        /// </summary>
        public event TimerEventGenerated TimerEventGenerated;

        public string CurrentActivity
        {
            get { return _currentActivity; }
            set
            {
                _currentActivity = value;
                this.NotifyPropertyChanged("CurrentActivity");
            }
        }

        public string CurrentActivityTime
        {
            get { return _currentActivityTime; }
            set
            {
                _currentActivityTime = value;
                this.NotifyPropertyChanged("CurrentActivityTime");
            }
        }

        public string AcitivityDate
        {
            get { return _acitivityDate; }
            set
            {
                _acitivityDate = value;
                this.NotifyPropertyChanged("AcitivityDate");
            }
        }

        /// <summary>
        /// Returns the shared instance; no second instance can be constructed.
        /// </summary>
        public static ActivityViewModel GetInstance()
        {
            return _instance;
        }

        public int GetSenseAppError()
        {
            return _error;
        }

        /// <summary>
        /// Clears the stored error, gets the monitor if there is none yet, and enables it. If the
        /// monitor cannot be obtained, _error keeps the Sense code for ShowErrorMessage and
        /// _initDone stays false, so a later call tries again.
        /// </summary>
        public async Task Initialize()
        {
            _error = -1;
            if (_activityMonitor == null)
            {
                // The lambda assigns the field as a side effect. CallSenseApiAsync reports only
                // whether the assignment threw.
                _error = await CallSenseApiAsync(async () => _activityMonitor = await ActivityMonitor.GetDefaultAsync());
            }
            if (_error == -1 && _activityMonitor != null)
            {
                // The monitor must be enabled before it records the history that the other methods
                // query.
                _activityMonitor.Enabled = true;
                var activationDate = SenseTestAppSettings.GetInstance().GetActivationDate();
                _installedDate = new DateTime(activationDate);
                // Record activity data if enabled by user settings.
                if (SenseTestAppSettings.GetInstance().GetAppRecordData())
                {
                    await UpdateActivityDataFile();
                }
                // Reached only on success, which is what allows OnForeGround to start logging.
                _initDone = true;
            }
        }

        /// <summary>
        /// Invokes the handlers only when at least one is subscribed; with no subscribers, invoking
        /// the event would throw.
        /// </summary>
        public void OnTimerEventGenerated(bool status)
        {
            if (TimerEventGenerated != null)
            {
                TimerEventGenerated(this, status);
            }
        }

        /// <summary>
        /// Appends any readings newer than the log's last line, then signals the foreground state.
        /// The signal is raised even when logging is off or initialisation has not finished.
        /// </summary>
        public async Task OnForeGround()
        {
            // Record activity data if enabled by user settings.
            if (SenseTestAppSettings.GetInstance().GetAppRecordData() && _initDone)
            {
                await UpdateActivityDataFile();
            }
            OnTimerEventGenerated(true);
        }

        /// <summary>
        /// Signals the background state only; nothing is saved here.
        /// </summary>
        public void OnBackGround()
        {
            OnTimerEventGenerated(false);
        }

        /// <summary>
        /// Builds a text report of the walks and runs on the given date, newest first. It takes the
        /// on-foot stretches from the activity history, then measures each one by subtracting two
        /// step-counter readings. It returns an empty string if the step counter can't be obtained
        /// or the day has fewer than two readings.
        /// </summary>
        public async Task<string> AnalyzeHistory(DateTime date)
        {
            string res = "";

            int error = -1;
            // The step counter is created once and kept in the field, so later calls skip this
            // step.
            if (_stepCounter == null)
                error = await CallSenseApiAsync(async () => _stepCounter = await StepCounter.GetDefaultAsync());

            if (error == -1 && _stepCounter != null)
            {
                // The date's history is read from local midnight for 24 hours.
                IList<ActivityMonitorReading> readingList = await GetActivityHistory(date);

                // We automatically note out the first point of activity reading as the start of day and the last point as the end of day.
                // Thus, we need at least two readings to do analysis. If less than two readings are obtained, simply return.
                if (readingList == null || readingList.Count < 2)
                {
                    return res;
                }

                // Process the history and get the simplified summary of all activities per day
                // What constitutes as a distinct activity (e.g. an hour of 'walking' since Sense doesn't
                //      differentiate how long someone's been walking, it returns a list of changes in activity.
                 
                string log = "";
                // The last reading is never a start point, because a walk needs a later reading to
                // end it. The inner loop can move i forward past a walk it has already counted.
                for (int i = 0; i < readingList.Count - 1; i++)
                {
                    ActivityMonitorReading reading = readingList[i];

                    // Ignore all the non-walking movements (Invehicle, biking)
                    if (!reading.OnFoot())
                        continue;

                    StepCounterReading startStepCount = null;
                    DateTime startStepTime = reading.Timestamp.LocalDateTime;
                    // Step totals at the start of the walk. Later they are subtracted from the
                    // totals at the stop to get the steps taken.
                    int startError = await CallSenseApiAsync(async () => startStepCount = await _stepCounter.GetStepCountAtAsync(reading.Timestamp));

                    if (startError == -1 && _stepCounter != null)
                    {
                        // This is the start of a walk (two minutes for example).
                        // Step forward to interate to find when we stop walking.
                        for (int j = i + 1; j < readingList.Count; j++)
                        {
                            // Moves past on-foot readings until the first reading that is not on
                            // foot, which is a candidate end of the walk.
                            ActivityMonitorReading movementReading = readingList[j];
                            if (movementReading.OnFoot())
                                continue;

                            // Gap between the candidate stop and the next on-foot reading. It
                            // decides whether the stop is real or only a pause.
                            TimeSpan stopDuration = new TimeSpan(0);
                            // Check when we stop walking.
                            int k;
                            // Finds the next on-foot reading. Setting j = k - 1 lets the outer j
                            // loop continue from that reading if this stop turns out too short.
                            for (k = j + 1; k < readingList.Count; k++)
                            {
                                stopDuration = readingList[k].Timestamp - movementReading.Timestamp;
                                if (readingList[k].OnFoot())
                                {
                                    j = k - 1;
                                    break;
                                }
                            }
                            // No later on-foot reading exists, so the stop is measured up to the
                            // current time and the j loop ends after this pass.
                            if (k >= readingList.Count)
                            {
                                stopDuration = DateTime.Now - movementReading.Timestamp;
                                j = k - 1;
                            }

                            // Stops shorter than MIN_STOP_DURATION (5 minutes) are skipped. The j
                            // loop then resumes at the next on-foot reading, which joins both
                            // walks into one activity.
                            if (stopDuration >= TimeSpan.FromMinutes(MIN_STOP_DURATION))
                            {
                                // Stay above the MIN_STOP_DURATION threshold so that we only record enough walking data
                                TimeSpan activityDuration = movementReading.Timestamp - startStepTime;
                                // Only walks lasting MIN_ACTIVITY_DURATION (10) minutes or more,
                                // from the first on-foot reading to the stop, are reported.
                                if (activityDuration >= TimeSpan.FromMinutes(MIN_ACTIVITY_DURATION))
                                {
                                    StepCounterReading stopStepCount = null;

                                    // Improve accuracy by sampling at least every five minutes
                                    int diff = movementReading.Timestamp.Minute % STEP_COUNTER_SAVE_INTERVAL;
                                    // Sample time for the end count is one minute past the next
                                    // multiple-of-five minute mark. For example, a stop at 10:23
                                    // gives diff 3, so 5 + 1 - 3 = 3 minutes are added and the
                                    // count is read at 10:26. A stop at 10:25 gives diff 0, so 6
                                    // minutes are added and the count is read at 10:31.
                                    await CallSenseApiAsync(async () => stopStepCount = await _stepCounter.GetStepCountAtAsync(movementReading.Timestamp + TimeSpan.FromMinutes(STEP_COUNTER_SAVE_INTERVAL + 1 - diff)));

                                    // The counts are unsigned, so the subtractions below are done
                                    // only when both totals have not gone down since the start.
                                    if (startStepCount != null && stopStepCount != null && stopStepCount.WalkingStepCount >= startStepCount.WalkingStepCount && stopStepCount.RunningStepCount >= startStepCount.RunningStepCount)
                                    {
                                        uint steps = stopStepCount.WalkingStepCount - startStepCount.WalkingStepCount;
                                        uint stepsRun = stopStepCount.RunningStepCount - startStepCount.RunningStepCount;
                                        // A walk is reported only if its walking steps exceed 450
                                        // or its running steps exceed MIN_MOVEMENT_STEPS_THRESHOLD
                                        // (250).
                                        if (steps > 450 || stepsRun > MIN_MOVEMENT_STEPS_THRESHOLD)
                                        {
                                            // Rounds to the nearest multiple of 50. For example,
                                            // 1234 / 50 = 24.68, which rounds to 25 and displays
                                            // as 1250. Math.Round rounds halves to even, so 125
                                            // becomes 2.5, then 2, then 100.
                                            uint displaySteps = (uint)(Math.Round(steps / (double)DISPLAY_STEPS_GRANULARITY) * DISPLAY_STEPS_GRANULARITY);
                                            uint displayStepsRun = (uint)(Math.Round(stepsRun / (double)DISPLAY_STEPS_GRANULARITY) * DISPLAY_STEPS_GRANULARITY);

                                            if (steps >= MIN_MOVEMENT_STEPS_THRESHOLD && displaySteps == 0)
                                                displaySteps = MIN_MOVEMENT_STEPS_THRESHOLD;
                                            if (stepsRun >= MIN_MOVEMENT_STEPS_THRESHOLD && displayStepsRun == 0)
                                                displayStepsRun = MIN_MOVEMENT_STEPS_THRESHOLD;

                                            // Each entry gives the start time, length, main type,
                                            // rounded steps and distance, and ends with a blank
                                            // line.
                                            string s = "Activity start: " + startStepTime.ToString("dd.MM.yy HH:mm") + "\r\n";
                                            // Hours include whole days, so a length of 1 day and 2
                                            // hours prints as 26 hours.
                                            s += "Length: " + String.Format("{0:D2}:{1:D2}:{2:D2}", activityDuration.Days * 24 + activityDuration.Hours, activityDuration.Minutes, activityDuration.Seconds) + "\r\n";
                                            // The activity type is whichever count is larger; a
                                            // tie counts as a run.
                                            s += "Type: " + (steps > stepsRun ? "walk" : "run") + "\r\n";
                                            s += "Steps walked: " + displaySteps + ", run: " + displayStepsRun + "\r\n";
                                            // Distances use the raw step counts, not the rounded
                                            // display values.
                                            s += "Distance walked: " + String.Format("{0:F1}", (steps * STEP_LENGTH / 1000)) + " km, run: " + String.Format("{0:F1}", (stepsRun * STEP_LENGTH / 1000)) + " km\r\n";
                                            s += "\r\n";
                                            // New entries go in front, so the final log lists
                                            // later walks first.
                                            log = s + log;

                                        }
                                    }
                                }
                                // We checked the current MovementReading, don't step into the movements inside.
                                i = j;
                                // Setting i = j makes the outer loop resume after this stop
                                // instead of treating readings inside the counted walk as new
                                // starts.
                                break;
                            }
                        }
                    }
                }
                // The step length heads the report only when the step counter was available;
                // otherwise the result stays empty.
                res = "Step length: " + STEP_LENGTH + " m\r\n\r\n" + log;
            }
            return res;
        }
        
        /// <summary>
        /// Reads the current mode and timestamp and publishes them through the bound properties. If
        /// the monitor is missing or the read fails, the properties are left unchanged.
        /// </summary>
        public async Task UpdateActivity()
        {
            if (_activityMonitor != null)
            {
                ActivityMonitorReading reading = null;
                await CallSenseApiAsync(
                    async () => reading = await _activityMonitor.GetCurrentReadingAsync());

                if (reading != null)
                {
                    // Converts the Activity enum value to its name for display.
                    CurrentActivity = Enum.GetName(typeof (Activity), reading.Mode);
                    CurrentActivityTime = reading.Timestamp.ToString(@"HH:mm:ss", CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Builds the header text with the day number, the English month name and the year. When
        /// the date is today, it adds a "TODAY: " prefix and takes the values from the clock.
        /// </summary>
        public void UpdateActivityDate(DateTime date)
        {
            if (date.Date == DateTime.Now.Date)
            {
                AcitivityDate = "TODAY: " + DateTime.Now.Day + " " + DateTime.Now.ToString("MMMM", CultureInfo.InvariantCulture) + " " + DateTime.Now.Year;
            }
            else
            {
                AcitivityDate = date.Day + " " + date.ToString("MMMM", CultureInfo.InvariantCulture) + " " + date.Year;
            }
        }
        // Returns a summary of sleep pattern of last night
        public async Task<string> RestSleepDetector(DateTime tonightDate)
        {
            // result1 collects the sleep and wake lines, and finalResult is what the method
            // returns.
            string finalResult = "", result1 = "";
            DateTime startDate;

            // Get last night's date
            startDate = new DateTime(tonightDate.Year, tonightDate.Month, tonightDate.Day, 21, 0, 0); // Start from 9 o'clock PM
            // The search window starts at 21:00 on the day before tonightDate and lasts three
            // hours, so it ends at midnight.
            startDate = startDate.AddDays(-1);

            // The history calls below are not wrapped in CallSenseApiAsync, so Sense exceptions
            // reach the caller; only a missing monitor is reported as text.
            if (_activityMonitor == null)
            {
                finalResult = "Error: activity monitor is uninitialized";
                return finalResult;
            }

            IList<ActivityMonitorReading> readingList = null;
            readingList = await _activityMonitor.GetActivityHistoryAsync(startDate, TimeSpan.FromHours(3));

            // An empty window gives a sleep time of 00:00:00.
            TimeSpan sleepTime = GetSleepTime(readingList);
            result1 = result1 + "sleep/rest started at :" + sleepTime.ToString() + "\r\n";

            int sleepHour = sleepTime.Hours;

            // Combines the previous evening's date with the detected time of day. GetWakeUpTime
            // measures its time since sleep from this value.
            DateTime sleepDate = new DateTime (startDate.Year, startDate.Month, startDate.Day, sleepTime.Hours, sleepTime.Minutes, sleepTime.Seconds);

            //get today's date
            startDate = tonightDate.Date;

            // Today's readings from midnight, used to find the wake-up time.
            readingList = await _activityMonitor.GetActivityHistoryAsync(startDate, TimeSpan.FromDays(1));
            if (readingList.Count == 0)
            {
                result1 = result1 + "Error: can't get today's activity";
                finalResult = result1;
                return finalResult;
            }

            // Returns zero when no wake-up is found, which also falls into the branch below.
            TimeSpan wakeupTime = GetWakeUpTime(readingList, sleepDate, startDate);

            result1 = result1 + "sleep/rest ended at : " + wakeupTime.ToString() + "\r\n";
            // A wake-up before 03:00, or none at all, suggests the sleep began after midnight. In
            // that case the report is replaced by GetPostMidnightSleepTime's result over today's
            // readings.
            if (wakeupTime.Hours < 3)
            {
                readingList = await _activityMonitor.GetActivityHistoryAsync(startDate, TimeSpan.FromDays(1));
                finalResult = GetPostMidnightSleepTime(readingList);
            }
            else
            {
                finalResult = result1;
            }

            return finalResult;
        }

        /// <summary>
        /// Lists the date's readings newest first, one mode and start time per block. Only a date
        /// equal to today's midnight is read up to the current time; any other value reads 24 hours
        /// from its midnight. If the monitor is missing or the call fails, the result is an empty
        /// string.
        /// </summary>
        public async Task<string> ActivityListForDay(DateTime date)
        {
            string result = "";
            DateTime startDate = date;

            IList<ActivityMonitorReading> readingList = null;

            if (_activityMonitor != null)
            {
                await CallSenseApiAsync(async () =>
                {
                    // This compares the whole DateTime, so a date that has a time of day never
                    // counts as today.
                    if (date == DateTime.Now.Date)
                        readingList = await _activityMonitor.GetActivityHistoryAsync(startDate.Date, DateTime.Now - DateTime.Now.Date);
                    else
                        readingList = await _activityMonitor.GetActivityHistoryAsync(startDate.Date, TimeSpan.FromDays(1));
                });

                if (readingList != null)
                {
                    // The history arrives oldest first; reversing it puts the latest activity at
                    // the top.
                    var reversed = readingList.AsEnumerable().Reverse();
                    foreach (var reading in reversed)
                    {
                        string curTimestamp = reading.Timestamp.ToString(@"HH:mm:ss", CultureInfo.InvariantCulture);
                        result += "Activity = "
                            + reading.Mode + "\n"
                            + "StartTime = " + curTimestamp + "\n"
                            + "\n";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds up the time spent in activityType on the given date. Each run of that mode lasts
        /// from its first reading until the next reading of a different mode. For example,
        /// Stationary at 01:00 followed by Walking at 07:30 adds 6:30.
        /// </summary>
        public async Task<TimeSpan> ActivitySummaryFromSensor(DateTime date, Activity activityType)
        {
            TimeSpan result = new TimeSpan();

            DateTime startDate = date;

            IList<ActivityMonitorReading> readingList = null;
            if (_activityMonitor != null)
            {
                await CallSenseApiAsync(async () =>
                {
                    if (date == DateTime.Now.Date)
                        readingList = await _activityMonitor.GetActivityHistoryAsync(startDate.Date, DateTime.Now - DateTime.Now.Date);
                    else
                        readingList = await _activityMonitor.GetActivityHistoryAsync(startDate.Date, TimeSpan.FromDays(1));
                });

                if (readingList != null && readingList.Count > 0)
                {

                    bool found = false;
                    TimeSpan startTime = new TimeSpan();
                    // Only changes of mode matter. Repeated readings of the target mode while a
                    // run is open are ignored, because found is already true.
                    foreach (ActivityMonitorReading reading in readingList)
                    {
                        DateTimeOffset curTimestamp = reading.Timestamp;

                        // Calculate sleep periods

                        if (reading.Mode == activityType && !found)
                        {
                            // start time should fix if the first report is in the next day
                            if (curTimestamp.Date.Date != date.Date)
                            {
                                startTime = new TimeSpan(0, 0, 0);                                
                            }
                            else
                            {
                                // Times are kept as time of day. A reading dated on a different
                                // day than date is taken as starting at 00:00:00.
                                startTime = new TimeSpan(curTimestamp.Hour, curTimestamp.Minute, curTimestamp.Second);
                            }

                            found = true;
                        }
                        else if (reading.Mode != activityType && found)
                        {
                            // Closes the open run at the first reading of another mode.
                            TimeSpan endTime = new TimeSpan(curTimestamp.Hour, curTimestamp.Minute, curTimestamp.Second);
                            result += endTime - startTime;
                            found = false;
                        }
                    }

                    // A run still open at the end of a past day is closed at 23:59:59. For today,
                    // the unfinished run is left out.
                    if (found)
                    {
                        // Can happen when user stays in bed forever. :)
                        if (date != DateTime.Now.Date) // in current day, don't update the summary
                        {
                            TimeSpan endTime = new TimeSpan(23, 59, 59);
                            result += endTime - startTime;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Looks for a stationary stretch of more than three hours in the given readings and
        /// reports when it started and when the movement that ended it began. Non-stationary breaks
        /// of 20 seconds or less are ignored, so the stretch continues. Returns "error" if no such
        /// stretch is found.
        /// </summary>
        private string GetPostMidnightSleepTime(IList<ActivityMonitorReading> activityList)
        {
            // Sleep detection relies on stationary activity, but sometimes the sensor flip the activity.
            // if the change is shown for less than 20 seconds, treat it as noise
            TimeSpan currentStillTimeMaxFlipThreshold = new TimeSpan(0, 0, 20);
            // True while the latest mode change was into Stationary.
            bool currentTimeStill = false;
            // True after a non-stationary break was seen during or after a stationary stretch. The
            // next stationary reading then decides whether that break was noise.
            bool foundStillDetection = false;
            // Time of day at which the latest break began; it is reported as the wake-up time.
            TimeSpan prevSleepEndTime = new TimeSpan();
            TimeSpan sleepStartTime = new TimeSpan();
            TimeSpan sleepEndTime = new TimeSpan();

            // Example: Stationary at 00:30, Walking at 06:10, Stationary at 06:20. The break lasts
            // 10 minutes, which is more than 20 seconds, and 06:20 minus 00:30 is 5:50. Its Hours
            // value of 5 is over 3, so the result shows sleep at 00:30:00 and wake-up at 06:10:00.
            foreach (ActivityMonitorReading reading in activityList)
            {
                DateTimeOffset curTimestamp = reading.Timestamp;

                if (reading.Mode == Activity.Stationary && !currentTimeStill)
                {
                    currentTimeStill = true;
                    // Stillness is returning after a break, so the length of that break is
                    // checked.
                    if (foundStillDetection) // this can only change in foundStillDetection = true
                    {
                        foundStillDetection = false;
                        TimeSpan wakeupTime = new TimeSpan(curTimestamp.Hour, curTimestamp.Minute, curTimestamp.Second);
                        TimeSpan diff = wakeupTime - prevSleepEndTime;

                        // A break of 20 seconds or less keeps the current sleepStartTime, so the
                        // stretch carries on across the flip.
                        if (diff > currentStillTimeMaxFlipThreshold)
                        {
                            TimeSpan sleepDuration = wakeupTime - sleepStartTime;

                            // TimeSpan.Hours is the hours component, so the stretch must reach at
                            // least four whole hours before it is reported.
                            if (sleepDuration.Hours > 3)
                            {
                                string sleepPattern = "Partied last night! \r\n" +
                                              "sleep time: " + sleepStartTime.ToString() + "\r\n" +
                                              "wakeup time: " + prevSleepEndTime.ToString();
                                return sleepPattern;
                            }
                            else
                            {
                                // A real break before a long enough stretch starts a new candidate
                                // stretch at this reading.
                                sleepStartTime = new TimeSpan(curTimestamp.Hour, curTimestamp.Minute, curTimestamp.Second);
                            }
                        }
                    }
                    else
                    {
                        // First stationary reading with no break pending: this starts the
                        // candidate stretch.
                        sleepStartTime = new TimeSpan(curTimestamp.Hour, curTimestamp.Minute, curTimestamp.Second);
                    }
                }
                else if (!foundStillDetection)
                {
                    // Records when the break began; later readings cannot overwrite it until
                    // stillness returns and clears foundStillDetection.
                    prevSleepEndTime = new TimeSpan(curTimestamp.Hour, curTimestamp.Minute, curTimestamp.Second);
                    if (currentTimeStill == true)
                    {
                        sleepEndTime = new TimeSpan(curTimestamp.Hour, curTimestamp.Minute, curTimestamp.Second);
                        currentTimeStill = false;
                    }

                    foundStillDetection = true;
                }
            }
            // Returned when no stretch passes the three-hour check.
            return "error";
        }

        /// <summary>
        /// Finds the first non-stationary reading that lasts until the next reading for longer than
        /// a noise limit, and returns its time of day. Short movements are counted, and once the
        /// count passes the allowed number the next movement is accepted as the wake-up. Returns
        /// zero if nothing qualifies.
        /// </summary>
        private TimeSpan GetWakeUpTime(IList<ActivityMonitorReading> activityList, DateTime sleepDate, DateTime date)
        {
            // Stays zero unless the loop accepts a wake-up.
            TimeSpan wakeUpTime = new TimeSpan();
            TimeSpan prevWakeUpTime = new TimeSpan(), currentWakeUpTime;
            bool foundMovement = false;
            int inactiveFlipNoiseCounter = 0;

            foreach (ActivityMonitorReading reading in activityList)
            {
                DateTimeOffset curTimestamp = reading.Timestamp;

                if ((reading.Mode != Activity.Stationary) && (foundMovement == false))
                {
                    prevWakeUpTime = new TimeSpan(curTimestamp.Hour, curTimestamp.Minute, curTimestamp.Second);
                    foundMovement = true;
                }
                else if (foundMovement)
                {
                    currentWakeUpTime = new TimeSpan(curTimestamp.Hour, curTimestamp.Minute, curTimestamp.Second);

                    // Places the reading on the date that was passed in, so its distance from the
                    // previous evening's sleepDate can be measured.
                    DateTime wakeupDate = new DateTime(date.Year, date.Month, date.Day, curTimestamp.Hour, curTimestamp.Minute, curTimestamp.Second);
                    TimeSpan diff = wakeupDate - sleepDate;
                    int numOfNoisesAllowed = 0;

                    TimeSpan maxInactiveNoiseAllowed;

                    // Uses diff.Hours, the hours component. After six or more hours since sleep,
                    // the limits are stricter: 15 seconds and 2 flips. Otherwise they are 40
                    // seconds and 3 flips. For example, sleep at 22:40 and a reading at 07:10
                    // gives 8:30, so the stricter limits apply.
                    if (diff.Hours >= 6)
                    {
                        maxInactiveNoiseAllowed = new TimeSpan(0, 0, 15);
                        numOfNoisesAllowed = 2;
                    }
                    else
                    {
                        maxInactiveNoiseAllowed = new TimeSpan(0, 0, 40);
                        numOfNoisesAllowed = 3;
                    }

                    // stationary noise is usually for a few seconds, use the timeout to ignore stationary flips
                    // Also ignore if the flips are not continuous 
                    if ((currentWakeUpTime - prevWakeUpTime) > maxInactiveNoiseAllowed || inactiveFlipNoiseCounter > numOfNoisesAllowed)
                    {
                        // The wake-up is the start of the movement that passed the test, not the
                        // reading that ended it.
                        wakeUpTime = prevWakeUpTime;
                        break;
                    }
                    // A short movement counts as noise. The next non-stationary reading then
                    // starts a new candidate.
                    inactiveFlipNoiseCounter++;
                    foundMovement = false;
                }
            }
            return wakeUpTime;
        }

        /// <summary>
        /// Scans the evening readings and returns the time of day of the last movement that ended a
        /// stationary flip long enough to count, or of a movement with no stationary reading before
        /// it. Stationary flips within the noise limit leave the result unchanged, unless more than
        /// three have been counted. Returns zero if there are no movement readings.
        /// </summary>
        private TimeSpan GetSleepTime(IList<ActivityMonitorReading> activityList)
        {
            TimeSpan sleepTime = new TimeSpan();
            TimeSpan prevSleepTime = new TimeSpan(), curSleepTime;
            bool foundNotMovement = false;
            int inactiveFlipNoiseCounter = 0;

            foreach (ActivityMonitorReading reading in activityList)
            {
                DateTimeOffset curTimestamp = reading.Timestamp;

                // Only movement readings can change the result; stationary readings just mark
                // where a flip began.
                if (reading.Mode != Activity.Stationary)
                {
                    if (foundNotMovement)
                    {
                        curSleepTime = new TimeSpan(curTimestamp.Hour, curTimestamp.Minute, curTimestamp.Second);

                        TimeSpan maxInactiveNoiseAllowed;
                        // The noise limit is 45 seconds for some late-evening readings and 20
                        // seconds otherwise, chosen by the movement reading's hour and minute.
                        if (((curSleepTime.Hours >= 22 && curSleepTime.Minutes >= 30) || curSleepTime.Hours > 23))
                        {
                            maxInactiveNoiseAllowed = new TimeSpan(0, 0, 45);
                        }
                        else
                        {
                            maxInactiveNoiseAllowed = new TimeSpan(0, 0, 20);
                        }

                        // stationary noise is usually for a few seconds, use the timeout to ignore stationary flips
                        // Also ignore if the flips are not continuous

                        if ((curSleepTime - prevSleepTime) > maxInactiveNoiseAllowed || inactiveFlipNoiseCounter > 3)
                        {
                            // A long stationary flip, or too many short ones, makes this movement
                            // the new candidate sleep time and resets the noise count.
                            sleepTime = new TimeSpan(curTimestamp.Hour, curTimestamp.Minute, curTimestamp.Second);
                            inactiveFlipNoiseCounter = 0;
                        }
                        else
                        {
                            // A short flip is treated as noise. The earlier movement time stays as
                            // the result.
                            inactiveFlipNoiseCounter++;
                        }
                        foundNotMovement = false;
                    }
                    else
                    {
                        // A movement with no stationary reading before it is always taken as the
                        // latest candidate.
                        sleepTime = new TimeSpan(curTimestamp.Hour, curTimestamp.Minute, curTimestamp.Second);
                    }
                }
                else if (!foundNotMovement)
                {
                    // Records where the stationary flip began. The next movement reading measures
                    // the flip from here.
                    prevSleepTime = new TimeSpan(curTimestamp.Hour, curTimestamp.Minute, curTimestamp.Second);
                    foundNotMovement = true;
                }
            }

            // The time of day of the last movement accepted, which RestSleepDetector prints as the
            // start of sleep or rest.
            return sleepTime;
        }

        /// <summary>
        /// Private, so only the static field creates the instance.
        /// </summary>
        private ActivityViewModel()
        {
            _error = -1; //OK
        }

        /// <summary>
        /// Appends to the log file every reading from the last NUM_HISTORY_DAYS days that is newer
        /// than the file's last line. If the file is empty or new, it writes every reading. Any
        /// exception during reading, parsing or writing is silently caught.
        /// </summary>
        public async Task UpdateActivityDataFile()
        {
            try
            {
                IList<ActivityMonitorReading> readingList = await GetActivityHistory();

                if (readingList != null)
                {
                    // Creates an empty file when none exists, so the append below always has a
                    // file to open.
                    string startdate = ReadLastLine(ACTIVITYFILE);
                    DateTimeOffset lastDate = new DateTimeOffset();

                    if (startdate.Length > 0)
                    {
                        string[] dateSplit = startdate.Split(',');
                        // Uses the same format that the lines are written in below, so the first
                        // field of the last line can be read back. A line in any other format
                        // throws and ends the update.
                        lastDate = DateTime.ParseExact(dateSplit[0], "dd/MM/yyyy HH:mm:ss.fff tt", CultureInfo.InvariantCulture);
                    }

                    IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication();
                    // Opened in append mode, so earlier entries are kept and new ones are added at
                    // the end.
                    IsolatedStorageFileStream writeFile = new IsolatedStorageFileStream(ACTIVITYFILE, FileMode.Append, appStorage);
                    StreamWriter writer = new StreamWriter(writeFile);

                    for (int i = 0; i < readingList.Count; i++)
                    {
                        // With an empty file, every reading in the history is written; otherwise
                        // only the readings newer than the last logged one.
                        if (startdate.Length == 0 || readingList[i].Timestamp > lastDate)
                        {
                            string data = "";

                            // Each line holds the timestamp, a comma, and the mode name.
                            data += readingList[i].Timestamp.ToString("dd/MM/yyyy HH:mm:ss.fff tt", CultureInfo.InvariantCulture) + ",";
                            data += Convert.ToString(readingList[i].Mode);
                            writer.WriteLine(data);
                        }
                    }

                    // Closing the writer flushes the buffered lines and also closes the underlying
                    // file stream.
                    writer.Close();
                }
            }
            catch (Exception) // can't write the data file
            {
            }
        }

        /// <summary>
        /// Reads the last NUM_HISTORY_DAYS days up to now. Returns null if the monitor is missing
        /// or the call throws.
        /// </summary>
        private async Task<IList<Lumia.Sense.ActivityMonitorReading>> GetActivityHistory()
        {
            // Activity monitor not inited? not much we can do.
            if (_activityMonitor == null)
            {
                return null;
            }

            IList<ActivityMonitorReading> result = null;
            // The window starts ten days before now and runs ten days, so it ends at the current
            // time.
            await CallSenseApiAsync(async () => result = await _activityMonitor.GetActivityHistoryAsync(
                DateTime.Now - TimeSpan.FromDays(NUM_HISTORY_DAYS),
                TimeSpan.FromDays(NUM_HISTORY_DAYS)));
            return result;
        }

        /// <summary>
        /// Reads 24 hours starting at midnight of the given date. Returns null if the monitor is
        /// missing or the call fails.
        /// </summary>
        private async Task<IList<ActivityMonitorReading>> GetActivityHistory(DateTime date)
        {
            // Activity monitor not inited? not much we can do.
            if (_activityMonitor == null)
            {
                return null;
            }

            IList<ActivityMonitorReading> result = null;
            await CallSenseApiAsync(async () => result = await _activityMonitor.GetActivityHistoryAsync(
                date.Date,
                TimeSpan.FromDays(1)));
            return result;

        }

        /// <summary>
        /// Runs one Sense operation and returns -1 if it finished without throwing. Otherwise it
        /// returns the Sense error code that SenseHelper maps from the exception's HResult. Callers
        /// read results through variables the lambda assigns.
        /// </summary>
        private async Task<int> CallSenseApiAsync(Func<Task> action)
        {
            Exception error = null;
            try
            {
                // Awaiting inside the try lets exceptions from the asynchronous part be caught
                // here as well.
                await action();
            }

            catch (Exception ex)
            {
                error = ex;
            }

            // Get error code if exception was thrown.
            if (error != null)
            {
                // SensorCore API found an error.
                return (int)SenseHelper.GetSenseError(error.HResult);
            }

            // Otherwise everything is ok.
            return -1;
        }

        /// <summary>
        /// Returns the last line of the file, or "" if the file is empty. A missing file is created
        /// empty and also returns "", so callers cannot tell the two cases apart.
        /// </summary>
        private string ReadLastLine(string filename)
        {
            using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (appStorage.FileExists(filename))
                {
                    IsolatedStorageFileStream readFile = new IsolatedStorageFileStream(filename, FileMode.Open, appStorage);
                    StreamReader reader = new StreamReader(readFile);
                    String line = "";
                    String lastline = "";
                    // Reads the whole file line by line, keeping only the latest line, so the time
                    // grows with the size of the log.
                    while ((line = reader.ReadLine()) != null)
                    {
                        lastline = line;
                    }
                    reader.Close();
                    readFile.Close();
                    return lastline;
                }
                else
                {
                    // Creating the file here lets the next append open it in Append mode.
                    IsolatedStorageFileStream writeFile = new IsolatedStorageFileStream(filename, FileMode.Create, appStorage);
                    writeFile.Close();
                    return "";
                }
            }
        }
        /// <summary>
        /// Shows the message for the code saved by the last Initialize call.
        /// </summary>
        public async Task ShowErrorMessage()
        {
            await Error.ShowErrorMessage(_error);
        }
    }
}
