// Does the phone's part for the background tasks, which the phone starts and which can't be
// started here: records a few step readings, registers the tasks as the app's MainPage_Loaded
// does, fires each trigger named on the command line and waits for its task. The stand-in toast
// notifier prints each toast shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lumia.Sense;
using SenseTestApplication.Utils;
using Windows.ApplicationModel.Background;

namespace SenseApp.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return Run(args).GetAwaiter().GetResult();
        }

        private static async Task<int> Run(string[] args)
        {
            DateTimeOffset now = DateTimeOffset.Now;
            SenseRecorder.Record(new StepCounterReading(now.AddHours(-2), 800, TimeSpan.FromMinutes(7), 0, TimeSpan.Zero));
            SenseRecorder.Record(new StepCounterReading(now.AddMinutes(-5), 2400, TimeSpan.FromMinutes(21), 350, TimeSpan.FromMinutes(2)));

            int result = 0;
            await BackgroundTaskUtils.RegisterDefaultBackgroundTasks();
            var fired = new List<BackgroundTaskRegistration>();
            foreach (string name in args)
            {
                if (!Enum.IsDefined(typeof(BackgroundTaskUtils.SenseTrigger), name))
                {
                    Console.WriteLine("Unknown trigger: " + name);
                    result = 1;
                    continue;
                }
                var before = BackgroundTaskRegistration.AllTasks.Keys.ToList();
                await BackgroundTaskUtils.RegisterNotification((BackgroundTaskUtils.SenseTrigger)Enum.Parse(typeof(BackgroundTaskUtils.SenseTrigger), name));
                fired.Add(BackgroundTaskRegistration.AllTasks.Values.Single(r => !before.Contains(r.TaskId)));
            }

            foreach (var registration in fired)
            {
                var trigger = (DeviceManufacturerNotificationTrigger)registration.Trigger;
                Console.WriteLine(trigger.TriggerQualifier + " fires " + registration.Name + " (" + registration.TaskEntryPoint + ")");
                var task = (IBackgroundTask)Activator.CreateInstance(Type.GetType(registration.TaskEntryPoint, true));
                var instance = new BackgroundTaskInstance();
                task.Run(instance);
                await instance.Completed;
            }
            return result;
        }
    }
}
