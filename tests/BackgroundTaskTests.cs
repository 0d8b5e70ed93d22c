/*
 * Tests that run the sense background tasks the way the phone would, through PhoneTest.RunTask,
 * and read their effects from the toast history and the local settings. An activity task's toast
 * carries its trigger time, and the step task's toast carries the current step reading or the
 * counter's state. An unsupported counter turns the service flag off, and the next run with a
 * ready counter turns it back on. The last test checks that the step task's deferral completes
 * only after its toast is out.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lumia.Sense;
using SenseTestApplication.Utils;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using Windows.UI.Notifications;
using Xunit;

namespace SenseApp.Tests
{
    public class BackgroundTaskTests : PhoneTest
    {
        /// <summary>
        /// The step task's entry point, a class name that RunTask creates by reflection.
        /// </summary>
        private const string StepTask = "SenseBackgroundTask.StepTriggerTask";

        private static string LastToast()
        {
            return ToastNotificationManager.History.GetHistory().Last().Content.InnerText;
        }

        /// <summary>
        /// The flag the step task writes is read as an object, so the asserts compare it with false
        /// and true as objects.
        /// </summary>
        private static object ServiceStatus()
        {
            return ApplicationData.Current.LocalSettings.Containers["SettingsContainer"].Values["SenseServiceStatus"];
        }

        [Fact]
        public async Task AnActivityTaskToastsItsTriggerTimeAndLaunchesTheAppWithIt()
        {
            await RunTask("SenseBackgroundTask.WalkingTriggerTask");

            var toast = ToastNotificationManager.History.GetHistory().Single().Content;
            // The time is in the en-US form that PhoneTest sets, with milliseconds and AM or PM,
            // and the launch argument repeats the toast text after the page's query key.
            Assert.Matches(@"^Walking trigger at \d\d/\d\d/\d{4} \d\d:\d\d:\d\d\.\d{3} (AM|PM)$", toast.InnerText);
            Assert.Equal("/MainPage.xaml?ToastLaunch=" + toast.InnerText, toast.DocumentElement.GetAttribute("launch"));
        }

        [Fact]
        public async Task TheStepTaskToastsTheCurrentReading()
        {
            await BackgroundTaskUtils.RegisterDefaultBackgroundTasks();
            // A walk time of 15 minutes and a run time of 2.5 minutes show in the toast as
            // 00:15:00 and 00:02:30.
            SenseRecorder.Record(new StepCounterReading(DateTimeOffset.Now, 1200, TimeSpan.FromMinutes(15), 300, TimeSpan.FromMinutes(2.5)));

            await RunTask(StepTask);

            Assert.Equal("StepCounterTrigger: ws = 1200, wt = 00:15:00, rs = 300, rt = 00:02:30", LastToast());
        }

        [Fact]
        public async Task AnUnsupportedCounterStopsTheServiceAndTheNextSupportedTriggerStartsIt()
        {
            await BackgroundTaskUtils.RegisterDefaultBackgroundTasks();
            // With the state Unsupported the task toasts Stop and sets the flag false; after the
            // state is set back to Ready, the next run toasts Start and sets it true.
            SenseRecorder.SetState(Sensor.StepCounter, SensorState.Unsupported);

            await RunTask(StepTask);
            Assert.Equal("StepCounterTrigger:Stop SenseService", LastToast());
            Assert.Equal(false, ServiceStatus());

            SenseRecorder.SetState(Sensor.StepCounter, SensorState.Ready);
            await RunTask(StepTask);
            Assert.Equal("StepCounterTrigger:Start SenseService", LastToast());
            Assert.Equal(true, ServiceStatus());
        }

        [Fact]
        public async Task ACounterThatCantBeHadIsReportedNull()
        {
            await BackgroundTaskUtils.RegisterDefaultBackgroundTasks();
            // Disabled, unlike Unsupported, gives a toast saying the counter is null rather than a
            // Stop.
            SenseRecorder.SetState(Sensor.StepCounter, SensorState.Disabled);

            await RunTask(StepTask);

            Assert.Equal("StepCounterTrigger: StepCounter is null", LastToast());
        }

        [Fact]
        public async Task TheStepTasksDeferralCompletesOnlyAfterItsToast()
        {
            await BackgroundTaskUtils.RegisterDefaultBackgroundTasks();
            SenseRecorder.Record(new StepCounterReading(DateTimeOffset.Now, 10, TimeSpan.Zero, 0, TimeSpan.Zero));
            var instance = new BackgroundTaskInstance();
            // The value stays -1 if the continuation never runs, so the assert then fails instead
            // of passing on a count of zero.
            int toastsAtCompletion = -1;
            // ExecuteSynchronously runs the count on the thread that completes the deferral, so it
            // sees the toast history as it is at that moment.
            var completion = instance.Completed.ContinueWith(
                t => toastsAtCompletion = ToastNotificationManager.History.GetHistory().Count,
                TaskContinuationOptions.ExecuteSynchronously);

            // The task is run directly rather than through RunTask, so the continuation is
            // attached before Run starts.
            new SenseBackgroundTask.StepTriggerTask().Run(instance);
            await completion;

            Assert.Equal(1, toastsAtCompletion);
        }
    }
}
