/*
 * Tests background-task registration through BackgroundTaskUtils: which tasks the MainPage_Loaded
 * sequence registers for given settings, that registering twice does not duplicate them, and that
 * every registered entry point shows a toast when run. Both tests share
 * RegisterAsMainPageLoadedDoes, which reads the notification settings, so each test writes its
 * settings before calling it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SenseTestApplication;
using SenseTestApplication.Utils;
using Windows.ApplicationModel.Background;
using Windows.UI.Notifications;
using Xunit;

namespace SenseApp.Tests
{
    public class RegistrationTests : PhoneTest
    {
        /// <summary>
        /// Registers as MainPage_Loaded does.
        /// </summary>
        private static async Task RegisterAsMainPageLoadedDoes()
        {
            // Default tasks are registered first, then one notification for each SenseTrigger
            // whose setting is on. The setting key is the trigger's enum name.
            await BackgroundTaskUtils.RegisterDefaultBackgroundTasks();
            foreach (BackgroundTaskUtils.SenseTrigger triggertype in Enum.GetValues(typeof(BackgroundTaskUtils.SenseTrigger)))
            {
                if (SenseTestAppSettings.GetInstance().GetAppNotificationSettingData(triggertype + ""))
                {
                    await BackgroundTaskUtils.RegisterNotification(triggertype);
                }
            }
        }

        [Fact]
        public async Task EveryRegisteredEntryPointRunsItsTaskAndShowsItsToast()
        {
            foreach (BackgroundTaskUtils.SenseTrigger trigger in Enum.GetValues(typeof(BackgroundTaskUtils.SenseTrigger)))
            {
                // Every trigger is switched on, so every notification task gets registered.
                SenseTestAppSettings.GetInstance().SetAppNotificationSettingData(trigger.ToString(), true);
            }
            Steps(DateTimeOffset.Now, 100, 10);

            await RegisterAsMainPageLoadedDoes();

            var registrations = BackgroundTaskRegistration.AllTasks.Values.ToList();
            // Eleven is the total expected with all triggers on, default tasks included.
            Assert.Equal(11, registrations.Count);
            foreach (var registration in registrations)
            {
                // The toast count is read before each run, so each task must add exactly one toast
                // whatever earlier tasks left in the history.
                int shown = ToastNotificationManager.History.GetHistory().Count;
                await RunTask(registration.TaskEntryPoint);
                Assert.Equal(shown + 1, ToastNotificationManager.History.GetHistory().Count);
            }
        }

        [Fact]
        public async Task OnlyTriggersWhoseSettingIsOnAreRegisteredAndRegisteringAgainReplaces()
        {
            SenseTestAppSettings.GetInstance().SetAppNotificationSettingData("WalkingActivity", true);
            SenseTestAppSettings.GetInstance().SetAppNotificationSettingData("BikingActivity", false);

            // Registering twice must replace the tasks, not add to them: three names are expected,
            // not six. Triggers whose setting was never written are expected to stay unregistered.
            await RegisterAsMainPageLoadedDoes();
            await RegisterAsMainPageLoadedDoes();

            var names = BackgroundTaskRegistration.AllTasks.Values.Select(r => r.Name).OrderBy(n => n);
            Assert.Equal(new[] { "DataClearedTask", "SenseApiStateTask", "WalkingTask" }, names);
            var walking = BackgroundTaskRegistration.AllTasks.Values.Single(r => r.Name == "WalkingTask");
            // The walking task is bound to its manufacturer trigger qualifier and must fire
            // repeatedly, not only once.
            Assert.Equal("lumia.sense.activity.walking", ((DeviceManufacturerNotificationTrigger)walking.Trigger).TriggerQualifier);
            Assert.False(((DeviceManufacturerNotificationTrigger)walking.Trigger).OneShot);

            // Unregistering returns true when it removes the walking registration.
            Assert.True(BackgroundTaskUtils.UnregisterNotification(BackgroundTaskUtils.SenseTrigger.WalkingActivity));
            Assert.DoesNotContain(BackgroundTaskRegistration.AllTasks.Values, r => r.Name == "WalkingTask");
            // The two default tasks are still registered, so they keep their background access.
            Assert.Equal(BackgroundAccessStatus.AllowedMayUseActiveRealTimeConnectivity, BackgroundExecutionManager.GetAccessStatus());
        }
    }
}
