/*
 * Performs the work behind the background triggers: raising toast notifications and, for the step
 * trigger, reading the step counter. HandleStepTrigger checks device support, consults a flag
 * persisted in local app settings, and then either flips that flag or fetches the current step
 * reading, reporting each outcome as a toast. Each Sense API call goes through CallSenseApiAsync,
 * which turns an exception into a false result and records a reason in _triggerReason. The
 * settings store is static and shared by all instances, while _triggerReason belongs to each
 * instance.
 */
using System;
using System.Threading.Tasks;
using Lumia.Sense;
using Windows.Storage;
using Windows.UI.Notifications;
using Windows.Data.Xml.Dom;
using Windows.System;
using Windows.UI.Popups;

namespace SenseBackgroundTask
{
    sealed class SenseTaskHandler
    {
        private const string SETTINGS_CONTAINER_NAME = "SettingsContainer";
        private const string SETTINGS_VALUE_SENSE_SERVICE_STATUS = "SenseServiceStatus";
        /// <summary>
        /// Set by CallSenseApiAsync on failure and by HandleStepTrigger on flag changes; several
        /// paths reset it to empty right after the toast that uses it.
        /// </summary>
        private string _triggerReason = "";
        private static ApplicationDataContainer _settings = ApplicationData.Current.LocalSettings;

        /// <summary>
        /// Returns true when action completes without throwing; on any exception it maps the
        /// HResult through SenseHelper.GetSenseError, stores a matching reason and returns false,
        /// so callers branch on the bool instead of catching.
        /// </summary>
        private async Task<bool> CallSenseApiAsync(Func<Task> action)
        {
            Exception failure = null;
            try
            {
                await action();
            }
            // Handle exceptions thrown by the Sense API.
            catch (Exception ex)
            {
                failure = ex;
                LogMessage("CallSenseApiAsync exception " + ex);
            }
            if (failure != null)
            {
                switch (SenseHelper.GetSenseError(failure.HResult))
                {
                    case SenseError.LocationDisabled:
                        LogMessage("Location has been disabled. Do you want to open Location settings now?");
                        _triggerReason = "Disabled Location";
                        return false;

                    case SenseError.MotionDataDisabled:
                        LogMessage("Motion data has been disabled. Do you want to open Motion data settings now?");
                        _triggerReason = "Disabled Motion Data";
                        return false;

                    // Any error other than disabled location or disabled motion data ends here
                    // with the reason Unknown.
                    default:
                        LogMessage("Failure: " + SenseHelper.GetSenseError(failure.HResult));
                        _triggerReason = "Unknown";
                        return false;
                }
            }
            return true;
        }

        internal static void SendToast(string content)
        {
            var xml =
                ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastText01);
            // The launch argument holds the same message as a ToastLaunch query value after the
            // page path.
            var launch = xml.CreateAttribute("launch");
            launch.Value = "/MainPage.xaml?ToastLaunch=" + content;
            xml.GetElementsByTagName("toast")[0].Attributes.SetNamedItem(launch);
            // ToastText01 has one text element, which receives the message.
            xml.GetElementsByTagName("text")[0].InnerText = content;
            var toast = new ToastNotification(xml);
            ToastNotificationManager.CreateToastNotifier().Show(toast);
        }
        private void LogMessage(string message)
        {
           
        }

        //******************************************************************
        // Step Counter
        //******************************************************************
        internal async Task HandleStepTrigger()
        {
            bool isSupported = await StepCounter.IsSupportedAsync();

            if (isSupported)
            {
                StepCounter stepCounter;
                
                object obj;

                // The stored flag records whether the step counter was last found supported: the
                // unsupported branch below writes false, and the next supported trigger writes
                // true.
                _settings.Containers[SETTINGS_CONTAINER_NAME].Values.TryGetValue(SETTINGS_VALUE_SENSE_SERVICE_STATUS, out obj);

                var status = (bool)obj;

                // Trace: an unsupported trigger stores false; the next supported trigger stores
                // true and only toasts Start SenseService; readings are toasted from the trigger
                // after that.
                if (!status)
                {
                    _settings.Containers[SETTINGS_CONTAINER_NAME].Values[SETTINGS_VALUE_SENSE_SERVICE_STATUS] = true;
                    _triggerReason = "Start SenseService";
                    SendToast("StepCounterTrigger:" + _triggerReason);
                    _triggerReason = "";

                    LogMessage("SenseService is Running again");
                }
                else
                {
                    LogMessage("StepCounter supported");

                    stepCounter = null;

                    // Calls StepCounter.GetDefaultAsync to create an instance of a StepCounter that is used to retrieve step counter readings.
                    if (await CallSenseApiAsync(async () =>
                    {
                        stepCounter = await StepCounter.GetDefaultAsync();
                    }))
                    {
                        LogMessage("StepCounter initialized");

                        StepCounterReading reading = null;

                        // Calls StepCounter.GetCurrentReadingAsync to retrieve data for the current step counter reading.
                        if (await CallSenseApiAsync(async () =>
                        {
                            reading = await stepCounter.GetCurrentReadingAsync();
                        }) && reading != null)
                        {
                            LogMessage("StepCounter Current reading is " + reading);
                            SendToast("StepCounterTrigger: ws = " + reading.WalkingStepCount + ", wt = " + reading.WalkTime.ToString() + ", rs = " + reading.RunningStepCount + ", rt = " + reading.RunTime.ToString() );
                        }

                    }
                    else
                    {
                        LogMessage("Failed to create instance of StepCounter");
                        SendToast("StepCounterTrigger: StepCounter is null");
                        // Clears the reason CallSenseApiAsync stored, since this toast reports the
                        // failure with fixed text.
                        _triggerReason = "";                            
                    }

                }

            }
            else
            {
                // Records the lack of support, so the next supported trigger takes the restart
                // path instead of reading steps.
                _settings.Containers[SETTINGS_CONTAINER_NAME].Values[SETTINGS_VALUE_SENSE_SERVICE_STATUS] = false;
                _triggerReason = "Stop SenseService";
                SendToast("StepCounterTrigger:" + _triggerReason);
                _triggerReason = "";

                LogMessage("SenseService is stopped");
            }                
        }
    }
}
