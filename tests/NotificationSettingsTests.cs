/*
 * Tests the notification settings model's list of triggers against the stored settings and the
 * registered background tasks. A trigger stored as checked before the model is built shows as
 * checked, yet no task is registered. Checking a trigger in the model stores true and registers
 * its task; unchecking it stores false and unregisters the task.
 */
using System;
using System.Linq;
using SenseTestApplication;
using SenseTestApplication.Model;
using SenseTestApplication.Utils;
using Windows.ApplicationModel.Background;
using Xunit;

namespace SenseApp.Tests
{
    public class NotificationSettingsTests : PhoneTest
    {
        [Fact]
        public void CheckingATriggerStoresItAndRegistersItsTaskAndUncheckingRemovesIt()
        {
            SenseTestAppSettings.GetInstance().SetAppNotificationSettingData("WalkingActivity", true);

            var model = new NotificationSettingsModel();

            // One entry per SenseTrigger name, in the enum's order.
            Assert.Equal(Enum.GetNames(typeof(BackgroundTaskUtils.SenseTrigger)), model.Activities.Select(a => a.Activity));
            Assert.Equal(new[] { "WalkingActivity" }, model.Activities.Where(a => a.IsChecked).Select(a => a.Activity));
            Assert.Empty(BackgroundTaskRegistration.AllTasks);

            var biking = model.Activities.Single(a => a.Activity == "BikingActivity");
            biking.IsChecked = true;
            Assert.True(SenseTestAppSettings.GetInstance().GetAppNotificationSettingData("BikingActivity"));
            // Biking registers under the name BikingTask, with the BikingTriggerTask class as its
            // entry point.
            Assert.Equal("SenseBackgroundTask.BikingTriggerTask", BackgroundTaskRegistration.AllTasks.Values.Single(r => r.Name == "BikingTask").TaskEntryPoint);

            biking.IsChecked = false;
            Assert.False(SenseTestAppSettings.GetInstance().GetAppNotificationSettingData("BikingActivity"));
            Assert.Empty(BackgroundTaskRegistration.AllTasks);
        }
    }
}
