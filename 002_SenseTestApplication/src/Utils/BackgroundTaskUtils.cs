/*
 * Registers and removes background tasks that start when the device raises a manufacturer
 * notification matching one of the triggers in its tables. Each trigger enum value maps through a
 * static dictionary to the details needed to build a DeviceManufacturerNotificationTrigger
 * registration. Registering first unregisters any task of the same name, then requests background
 * access and registers again, so re-registering a name replaces its earlier task. The default
 * tasks are registered as a group after a status flag is seeded in local settings, while the other
 * tasks are registered or removed one at a time on request. Failures are caught and reported as
 * false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using Windows.Storage;

namespace SenseTestApplication.Utils
{
    public class BackgroundTaskUtils
    {
        /// <summary>
        /// Name of the local settings container that holds the service status flag.
        /// </summary>
        private const string SettingsContainerName = "SettingsContainer";
        private const string SenseServiceStatus = "SenseServiceStatus";
        /// <summary>
        /// Triggers that callers may register or remove one at a time through RegisterNotification
        /// and UnregisterNotification.
        /// </summary>
        public enum SenseTrigger
        {
            PedometerUpdate,
            WalkingActivity,
            BikingActivity,
            InVehicleActivity,
            RunningActivity,
            MovingActivity,
            IdleActivity,
            StationaryActivity,
            OtherActivity
        }

        /// <summary>
        /// Triggers that are registered only as a group by RegisterDefaultBackgroundTasks.
        /// </summary>
        private enum DefaultSenseTrigger
        {
            ApiStateChanged,
            MotionDataCleared
        }

        /// <summary>
        /// Every SenseTrigger value has an entry here, so lookups for defined values succeed, while
        /// a value cast from an out-of-range integer throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<SenseTrigger, TriggerDetails> TriggerDetails =
            new Dictionary<SenseTrigger, TriggerDetails>()
            {
                { SenseTrigger.PedometerUpdate,    new TriggerDetails("lumia.sense.pedometerupdate","PedometerTask","SenseBackgroundTask.StepTriggerTask") },
                { SenseTrigger.BikingActivity,     new TriggerDetails("lumia.sense.activity.biking","BikingTask","SenseBackgroundTask.BikingTriggerTask") },
                { SenseTrigger.InVehicleActivity,  new TriggerDetails("lumia.sense.activity.vehicle","InVehicleTask","SenseBackgroundTask.InVehicleTriggerTask") },
                { SenseTrigger.WalkingActivity,    new TriggerDetails("lumia.sense.activity.walking","WalkingTask","SenseBackgroundTask.WalkingTriggerTask") },
                { SenseTrigger.RunningActivity,    new TriggerDetails("lumia.sense.activity.running","RunningTask","SenseBackgroundTask.RunningTriggerTask") },
                { SenseTrigger.IdleActivity,       new TriggerDetails("lumia.sense.activity.idle","IdleTask","SenseBackgroundTask.IdleTriggerTask") },
                { SenseTrigger.StationaryActivity, new TriggerDetails("lumia.sense.activity.stationary","StationaryTask","SenseBackgroundTask.StationaryTriggerTask") },
                { SenseTrigger.MovingActivity,     new TriggerDetails("lumia.sense.activity.moving","MovingTask","SenseBackgroundTask.MovingTriggerTask") },
                { SenseTrigger.OtherActivity,      new TriggerDetails("lumia.sense.activity.other","Other","SenseBackgroundTask.OtherTriggerTask") }
            };
        /// <summary>
        /// Lookups here cover both DefaultSenseTrigger values, which RegisterDefaultBackgroundTasks
        /// walks through in full.
        /// </summary>
        private static readonly Dictionary<DefaultSenseTrigger, TriggerDetails> DefaultTriggerDetails =
            new Dictionary<DefaultSenseTrigger, TriggerDetails>()
            {
                { DefaultSenseTrigger.ApiStateChanged, new TriggerDetails("lumia.sense.senseapistatechanged","SenseApiStateTask","SenseBackgroundTask.SenseApiStateChangedTask") },
                { DefaultSenseTrigger.MotionDataCleared, new TriggerDetails("lumia.sense.motiondatacleared","DataClearedTask","SenseBackgroundTask.MotionDataClearedTask") }
            };
        /// <summary>
        /// Captured once when the type is first used and shared by every static method.
        /// </summary>
        private static ApplicationDataContainer settings = ApplicationData.Current.LocalSettings;

        /// <summary>
        /// Returns true only if each default task registered, for example false when one of the two
        /// registrations throws.
        /// </summary>
        public static async Task<bool> RegisterDefaultBackgroundTasks()
        {
            if (!settings.Containers.ContainsKey(SettingsContainerName))
            {
                settings.CreateContainer(SettingsContainerName, ApplicationDataCreateDisposition.Always);
            }
            // The flag is added only when absent, so a value saved earlier, including false, is
            // kept.
            if (!settings.Containers[SettingsContainerName].Values.ContainsKey(SenseServiceStatus))
            {
                settings.Containers[SettingsContainerName].Values.Add(SenseServiceStatus, true);
            }
            bool result = true;
            foreach (DefaultSenseTrigger eventAction in Enum.GetValues(typeof(DefaultSenseTrigger)))
            {
                // The non-short-circuit & means later tasks are still registered after an earlier
                // one fails.
                result = result & await RegisterBackgroundTask(DefaultTriggerDetails[eventAction]);
            }
            return result;
        }

        /// <summary>
        /// Returns true when a task with this name was found and removed, and false when none
        /// exists or an exception is caught.
        /// </summary>
        private static bool UnregisterBackgroundTask(TriggerDetails details)
        {
            bool hasRegistered = false;
            try
            {
                bool foundOEMtask = false;
                foreach (var task in BackgroundTaskRegistration.AllTasks)
                {
                    if (task.Value.Name == details.TaskName)
                    {
                        foundOEMtask = true;
                        // Passing true also cancels any running instance of the task; only the
                        // first matching name is removed.
                        task.Value.Unregister(true);
                        hasRegistered = true;
                        break;
                    }
                }
                // Background access is for the whole app, so it is removed only with its last task.
                if (foundOEMtask && BackgroundTaskRegistration.AllTasks.Count == 0)
                {
                    BackgroundExecutionManager.RemoveAccess();
                }
            }
            catch (Exception ex)
            {
                LogMessage("Failed to unregister OEM task, error:" + ex.ToString());
            }
            return hasRegistered;
        }

        private static async Task<bool> RegisterBackgroundTask(TriggerDetails details)
        {
            bool hasRegistered = false;
            try
            {
                // Clears an older task of the same name first so a second call does not leave two
                // registrations; its result is not needed here.
                UnregisterBackgroundTask(details);
                // We need to request for background access first
                await BackgroundExecutionManager.RequestAccessAsync();
                // Create new neccessary instances
                var taskRegistrationInstance = new BackgroundTaskBuilder();
                // With oneShot false, the trigger stays registered and fires on each matching
                // notification rather than once.
                var oemTrigger = new DeviceManufacturerNotificationTrigger(details.TriggerName,
                    oneShot:false);

                // Let's check our background access status
                BackgroundExecutionManager.GetAccessStatus();

                // Let's set our instance and register the instance
                taskRegistrationInstance.SetTrigger(oemTrigger);
                taskRegistrationInstance.TaskEntryPoint = details.EntryPoint;
                taskRegistrationInstance.Name = details.TaskName;
                taskRegistrationInstance.Register();
                // Reached only when Register did not throw, so the result reflects a completed
                // registration.
                hasRegistered = true;

            }
            catch (Exception ex)
            {
                LogMessage("Failed to register OEM task, error:"+ ex.ToString());
            }
            return hasRegistered;
        }

        /// <summary>
        /// Each call replaces any existing task for this trigger, because RegisterBackgroundTask
        /// unregisters by name first.
        /// </summary>
        public static async Task<bool> RegisterNotification(SenseTrigger trigger)
        {
            return await RegisterBackgroundTask(TriggerDetails[trigger]);
        }

        /// <summary>
        /// Returns false when no task for this trigger was registered, so calling it twice is
        /// harmless.
        /// </summary>
        public static bool UnregisterNotification(SenseTrigger trigger)
        {
            return UnregisterBackgroundTask(TriggerDetails[trigger]);
        }

        private static void LogMessage(string message)
        {
        }

    }
}
