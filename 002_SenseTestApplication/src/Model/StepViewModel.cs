using Lumia.Sense;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SenseTestApplication.Content;
using System.IO.IsolatedStorage;
using System.IO;
using System.Globalization;

namespace SenseTestApplication.Model
{
    public class StepViewModel : ModelBase
    {
        //Create a new instance to the stepviewmodel (Singleton Pattern)
        private static StepViewModel _instance = new StepViewModel();
        private const string STEPFILE = "stepdata.txt";
        //the step counter
        private StepCounter _stepCounter;
        //string to store the total walking steps
        private string _totalWalkSteps;
        //string to store the total running steps
        private string _totalRunSteps;
        //string to store the total running time
        private string _totalRunTime;
        //string to store the total walking time
        private string _totalWalkTime;
        //string to store the date for steps
        private string _stepsDate;
        //int to store the current sense API error.
        private int _error;
        //create an event handler for to generate timer event to the UI.
        public event TimerEventGenerated TimerEventGenerated;
        //stepdata reading
        private StepData _stepDataInit;
        private bool _initDone;

        //expose the steps date string.
        public string StepsDate
        {
            get { return _stepsDate; }
            set
            {
                _stepsDate = value;
                NotifyPropertyChanged("StepsDate");
            }
        }

        //expose the totalwalksteps string.
        public string TotalWalkingSteps
        {
            get { return _totalWalkSteps; }
            set
            {
                _totalWalkSteps = value;
                NotifyPropertyChanged("TotalWalkingSteps");
            }
        }

        //expose the totalrunsteps string.
        public string TotalRuningSteps
        {
            get { return _totalRunSteps; }
            set
            {
                _totalRunSteps = value;
                NotifyPropertyChanged("TotalRuningSteps");
            }
        }

        //expose the total walk time string.
        public string TotalWalkingTime
        {
            get { return _totalWalkTime; }
            set
            {
                _totalWalkTime = value;
                NotifyPropertyChanged("TotalWalkingTime");
            }
        }

        //expose the total run time string
        public string TotalRunTime
        {
            get { return _totalRunTime; }
            set
            {
                _totalRunTime = value;
                NotifyPropertyChanged("TotalRunTime");
            }
        }

        //returns a singleton instance called stepviewmodel.
        public static StepViewModel GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// returns the current generated sense api error code.
        /// </summary>
        /// <returns></returns>
        public int GetSenseAppError()
        {
            return _error;
        }


        /// <summary>
        /// This holds the last live reading from UpdateCurrentSteps. Local variables named reading
        /// elsewhere in the class hide it.
        /// </summary>
        public StepCounterReading reading;
        /// <summary>
        /// Initialize the step counter application.
        /// </summary>
        /// <returns></returns>
        public async Task Initialize()
        {
            // This resets the error to "no error" so that the following check only proceeds when
            // the counter was obtained without a sensor error.
            _error = -1;
            //get the step counter.
            if (_stepCounter == null)
            {
               _error = await CallSenseApiAsync(async () =>
               {
                    _stepCounter = await StepCounter.GetDefaultAsync();
                });
            }

             //create another instance for holding 00:00 app activation data
            if (_stepCounter != null && _error == -1)
            {
                _stepDataInit = new StepData();
                // The baseline for today is the last reading logged yesterday. UpdateCurrentSteps
                // subtracts it from each live reading, so it must be set before the first timer
                // tick.
                StepCounterReading reading = await GetLastEntryOfDayFromSensor(DateTime.Now.Date.AddDays(-1));
                if (reading != null)
                {
                    _stepDataInit.StepsRun = reading.RunningStepCount;
                    _stepDataInit.StepsWalk = reading.WalkingStepCount;
                    _stepDataInit.TimeRun = reading.RunTime;
                    _stepDataInit.TimeWalk = reading.WalkTime;
                }
                if (SenseTestAppSettings.GetInstance().GetAppRecordData()) //for testing
                {
                    await UpdateStepDataFile();
                }
                // OnForeGround does nothing with the file or the baseline until this flag is set,
                // because only here has _stepDataInit been created.
                _initDone = true;
            }
        }

        /// <summary>
        /// Generate an event to update the UI when new step data is pulled from the sensor.
        /// </summary>
        /// <param name="status"></param>
        public void OnTimerEventGenerated(bool status)
        {
            if (TimerEventGenerated != null)
            {
                TimerEventGenerated(this, status);
            }
        }

        /// <summary>
        /// Activate the activity sensor.
        /// </summary>
        /// <returns></returns>
        public async Task ActivateSensorPipeline()
        {
            if (_stepCounter != null)
            {
                await CallSenseApiAsync(async () =>
                { 
                    await _stepCounter.ActivateAsync();
                });
            }
        }

        /// <summary>
        /// Deactivate the activity sensor.
        /// </summary>
        /// <returns></returns>
        public async Task DeactivateSensorPipeline()
        {
            if (_stepCounter != null)
            {
                await CallSenseApiAsync(async () =>
                {
                    await _stepCounter.DeactivateAsync();
                });
            }
        }

        /// <summary>
        /// Call this method when going into the background.
        /// </summary>
        public void OnBackGround()
        {
            OnTimerEventGenerated(false); //just to stop the timer.
        }

        /// <summary>
        /// Call this method when app goes into the forground from background.
        /// </summary>
        /// <returns></returns>
        public async Task OnForeGround()
        {
            // The file is updated before the baseline is refreshed and before the timer is
            // restarted at the end of the method.
            if (_stepCounter != null && SenseTestAppSettings.GetInstance().GetAppRecordData() && _initDone) //for testing
            {
                await UpdateStepDataFile();
            }

            if (_stepCounter != null && _initDone)
            {
                // The baseline is refreshed on every return to the foreground because the date may
                // have changed while the app was in the background. Without this, the day's totals
                // would be measured from an older day's end.
                StepCounterReading reading = await GetLastEntryOfDayFromSensor(DateTime.Now.Date.AddDays(-1));
                if (reading != null)
                {
                    _stepDataInit.StepsRun = reading.RunningStepCount;
                    _stepDataInit.StepsWalk = reading.WalkingStepCount;
                    _stepDataInit.TimeRun = reading.RunTime;
                    _stepDataInit.TimeWalk = reading.WalkTime;
                }
            }

            // true restarts the timer; OnBackGround sends false to stop it.
            OnTimerEventGenerated(true);
        }

        /// <summary>
        /// Get all the step counts for the given day.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public async Task<string> GetDayDetailsFromSensor(DateTime date)
        {
            string history_details = "";
            IList<StepCounterReading> history = null;

            if (_stepCounter != null)
            {
                // we can use different time ranges for the history request..
                // also we don't necessarily need the default step counter 
                _error = await CallSenseApiAsync(
                    async () =>
                    {
                        history = await _stepCounter.GetStepCountHistoryAsync(
                            date.Date, TimeSpan.FromDays(1)
                    );

                });

            }
            if (history != null)
            {
                // The history is reversed so that the newest reading is listed first. The result
                // is an empty string when there is no history or the call failed.
                foreach (var item in history.Reverse<StepCounterReading>())
                {
                    history_details = (history_details + "Walk steps = " + item.WalkingStepCount.ToString() + "\nWalk time = " +
                    item.WalkTime.ToString() + "\nRun steps = " +item.RunningStepCount.ToString() + "\nRun time = " + 
                    item.RunTime.ToString()+  "\nTime Stamp = " + item.Timestamp.TimeOfDay.ToString() + "\n\n");
                }
            }
            return history_details;
        }

        /// <summary>
        /// Update step details.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public async Task UpdateStepsDate(DateTime date)
        {
            // For today only the date text is set here; the counts are not recomputed by this
            // method.
            if (date.Date == DateTime.Now.Date)  //compare only the date part.
            {
                this.StepsDate = "TODAY: " + (DateTime.Now).Day.ToString() + " " + (DateTime.Now).ToString("MMMM", CultureInfo.InvariantCulture) + " " + (DateTime.Now).Year.ToString();
            }
            else
            {
                this.StepsDate = date.Day.ToString() + " " + date.ToString("MMMM", CultureInfo.InvariantCulture) + " " + date.Year.ToString();

                await StepsForTheDay(date);
            }
        }

        /// <summary>
        /// Update the current steps from the sensor.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UpdateCurrentSteps()
        {
            if (_stepCounter != null)
            {
                // The field is cleared first so that a failed read leaves it null and the method
                // returns false instead of showing a stale reading.
                reading = null;
                _error = await CallSenseApiAsync(async () =>
                {
                    reading = await _stepCounter.GetCurrentReadingAsync();
                });

                if (reading != null)
                {
                    // Sensor counts are cumulative, so today's figure is the current reading minus
                    // the baseline taken from yesterday's last reading. For example, 12000 walking
                    // steps now against a 9500 baseline shows "2500 steps". If the current value
                    // is below the baseline, the raw value is shown instead of a negative number.
                    this.TotalWalkingSteps = ((reading.WalkingStepCount >= _stepDataInit.StepsWalk) ? (reading.WalkingStepCount - _stepDataInit.StepsWalk).ToString() : reading.WalkingStepCount.ToString()) + " steps";
                    this.TotalWalkingTime = ((reading.WalkTime >= _stepDataInit.TimeWalk) ? (reading.WalkTime - _stepDataInit.TimeWalk).ToString() : reading.WalkTime.ToString());
                    this.TotalRuningSteps = ((reading.RunningStepCount >= _stepDataInit.StepsRun) ? (reading.RunningStepCount - _stepDataInit.StepsRun).ToString() : reading.RunningStepCount.ToString()) + " steps";
                    this.TotalRunTime = ((reading.RunTime >= _stepDataInit.TimeRun) ? (reading.RunTime - _stepDataInit.TimeRun).ToString() : reading.RunTime.ToString());
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Get step details for the last hour.
        /// </summary>
        /// <returns></returns>
        public async Task<StepCounterReading> GetLastHourSteps()
        {
            StepCounterReading onehourearlier = null;
            if (_stepCounter != null)
            {
                _error = await CallSenseApiAsync(async () =>
                {
                    // This returns the cumulative reading as of one hour ago, not the steps taken
                    // during the last hour. It is null if the call failed.
                    onehourearlier = await _stepCounter.GetStepCountAtAsync(DateTime.Now.AddHours(-1));
                });

            }
            return onehourearlier;
        }


        //Constructor (Singleton Pattern)
        private StepViewModel()
        {
            //set _error to undefined.
            _error = -1;
        }

        /// <summary>
        /// Get step details for the day selected.
        /// </summary>
        /// <param name="selectedDate"></param>
        /// <returns></returns>
        /// 
        private async Task StepsForTheDay(DateTime selectedDate)
        {
            //find the last entry for the day before.
            StepCounterReading previousDay = await GetLastEntryOfDayFromSensor(selectedDate.AddDays(-1)); 
            //get last entry for the selected day.
            StepCounterReading selectedDay = await GetLastEntryOfDayFromSensor(selectedDate);


            //if the end of the day before is not found then go back day by day until its found.
            if ((previousDay == null))
            {
                //look back at most five days.
                int currentIndex = 2;
                // Days -2 through -5 are tried, because the loop stops once currentIndex reaches
                // 6. Together with the first try at -1, that is five days at most. If none of them
                // has data, the selected day's own cumulative value is shown.
                do
                {
                    //get the previous days reading.
                    previousDay = await GetLastEntryOfDayFromSensor(selectedDate.AddDays(-currentIndex)); 
                    if ((previousDay != null))
                    { 
                        break;
                    }
                    //look for the next previous day.
                    currentIndex += 1; 
                } while (currentIndex < 6);
            }

            //if a previous day is found then do the math and find the total steps for the day.
            if ((previousDay != null) && (selectedDay != null))
            { 
                this.TotalWalkingSteps = (selectedDay.WalkingStepCount - previousDay.WalkingStepCount).ToString();
                this.TotalWalkingTime = (selectedDay.WalkTime - previousDay.WalkTime).ToString();
                this.TotalRuningSteps = (selectedDay.RunningStepCount - previousDay.RunningStepCount).ToString();
                this.TotalRunTime = (selectedDay.RunTime - previousDay.RunTime).ToString();
            }
            //if the end of day is not found and the selected day has some steps then return the total from the current day.
            else
            {
                if ((selectedDay != null))
                { 
                    this.TotalWalkingSteps = selectedDay.WalkingStepCount.ToString();
                    this.TotalWalkingTime = selectedDay.WalkTime.ToString();
                    this.TotalRuningSteps = selectedDay.RunningStepCount.ToString();
                    this.TotalRunTime = selectedDay.RunTime.ToString();
                }
                //if no steps for the selected day then set it to 0.
                else
                { 
                    this.TotalWalkingSteps = "0 steps";
                    this.TotalWalkingTime = "00:00:00";
                    this.TotalRuningSteps = "0 steps"; 
                    this.TotalRunTime = "00:00:00";
                }
            }
        }

        /// <summary>
        /// Write to a data file.
        /// </summary>
        /// <returns></returns>
        public async Task UpdateStepDataFile()
        {
            // Every exception is swallowed, so a failed sensor call, a failed parse or an IO error
            // leaves the file as it was with no error shown.
            try
            {
                //get the step history from the sensor.
                IList<StepCounterReading> history = await GetStepsHistory();

                if (history != null)
                {

                    string lastLine = ReadLastLine(STEPFILE);
                    DateTimeOffset lastTimeStamp = new DateTimeOffset(); 

                    if (lastLine.Length > 0)
                    {
                        string[] data = lastLine.Split(',');
                        // This format string must stay identical to the one used when writing
                        // lines below. Otherwise the last timestamp cannot be parsed, and the
                        // exception ends the whole update without appending anything.
                        lastTimeStamp = DateTime.ParseExact(data[0], "dd/MM/yyyy HH:mm:ss.fff tt", CultureInfo.InvariantCulture);
                    }

                    IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication();
                    StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(STEPFILE, FileMode.Append, file));

                    for (int index = 0; index < history.Count; index++)
                    {
                        //only write entries newer than the last logged one.
                        if ((lastLine.Length == 0) || (history[index].Timestamp > lastTimeStamp))
                        {
                            string line = "";

                            //create the data line.
                            line = line + history[index].Timestamp.ToString("dd/MM/yyyy HH:mm:ss.fff tt", CultureInfo.InvariantCulture) + ",";
                            line = line + history[index].RunningStepCount.ToString() + ",";
                            line = line + history[index].RunTime.ToString() + ",";
                            line = line + history[index].WalkingStepCount.ToString() + ",";
                            line = line + history[index].WalkTime.ToString();

                            //writes the data line.
                            writer.WriteLine(line);

                        }
                    }

                    writer.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Read the last log of history.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private string ReadLastLine(string filename)
        {
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {

                // OpenOrCreate creates the file if it is missing, so the caller always gets a file
                // to append to. An empty file yields "".
                IsolatedStorageFileStream stream = new IsolatedStorageFileStream(filename,
                    FileMode.OpenOrCreate, file);
                if (file.FileExists(filename))
                {
                    StreamReader reader = new StreamReader(stream);
                    string nextLine = "";
                    string returnLine = "";
                    // The whole file is read to find its last line, so the cost grows with the
                    // size of the log.
                    while ((nextLine = reader.ReadLine()) != null)
                    {
                        returnLine = nextLine;
                    }
                    reader.Close();
                    stream.Close();
                    return returnLine;
                }
                else
                {
                    IsolatedStorageFileStream newFile = new IsolatedStorageFileStream(filename,
                        FileMode.Create, file);
                    newFile.Close();
                    return "";
                }
            }
        }

        /// <summary>
        /// Get step details since the last log into the history file.
        /// </summary>
        /// <returns></returns>
        private async Task<IList<StepCounterReading>> GetStepsHistory()
        {
            IList<StepCounterReading> result = null;

            //get the current record from the senses API.
            if (_stepCounter != null)
            {
                _error = await CallSenseApiAsync(async () =>
                {
                    // The window is the ten days ending now, which bounds how far back a first
                    // write to an empty log reaches.
                    result = await _stepCounter.GetStepCountHistoryAsync(DateTime.Now - TimeSpan.FromDays(10), TimeSpan.FromDays(10));
                });
            }
            return result;
        }

        /// <summary>
        /// Get details for the specified day. 
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private async Task<StepCounterReading> GetLastEntryOfDayFromSensor(DateTime date)
        {
            StepCounterReading reading = null;
            IList<StepCounterReading> history = null;
            
            //get the current record from the senses API.
            if (_stepCounter != null)
            {
                // This overwrites _error on every call, so GetSenseAppError reports the most
                // recent sensor call only, including the lookups made inside other methods.
                _error = await CallSenseApiAsync(async () =>
                {
                    history = await _stepCounter.GetStepCountHistoryAsync(date.Date, TimeSpan.FromDays(1));
                });
            }

            if ((history != null) && (history.Count > 0))
            { 
                // The last item of the one-day window is taken as the end-of-day reading, which
                // relies on the history being ordered oldest first. The result is null when there
                // is no data or the call failed.
                reading = history.AsEnumerable<StepCounterReading>().Last(); 
            }
            return reading;
        }

        /// <summary>
        /// Call the sense api and handle error checks.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        private async Task<int> CallSenseApiAsync(
        Func<Task> action)
        {
            // The wrapper takes a delegate so every sensor call gets the same catch and the same
            // error mapping.
            Exception exception = null;
            try
            {
                await action();
            }
            catch (Exception e)
            {
                exception = e;
            }

            // -1 means success everywhere in this class. Any exception from the sensor call is
            // caught and turned into a SenseError code from its HResult, so callers never see the
            // exception.
            return (exception == null) ?
                -1 :
                (int)SenseHelper.GetSenseError(exception.HResult);
        }

        /// <summary>
        /// Shows and error message for an specific error.
        /// </summary>
        /// <returns></returns>
        public async Task ShowErrorMessage()
        {
            await Error.ShowErrorMessage(this._error);
        }
    }
}
