using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using Lumia.Sense;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using Windows.UI.Notifications;

namespace SenseApp.Tests
{
    /// <summary>
    /// Each test starts on a new phone: no sensor readings, settings, logs, tasks or toasts, and
    /// the phone's culture.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

        protected PhoneTest()
        {
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            SenseRecorder.Clear();
            IsolatedStorageSettings.ApplicationSettings.Clear();
            ToastNotificationManager.History.Clear();
            foreach (var task in BackgroundTaskRegistration.AllTasks)
            {
                task.Value.Unregister(true);
            }
            ApplicationData.Current.LocalSettings.DeleteContainer("SettingsContainer");
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (var file in store.GetFileNames())
                {
                    store.DeleteFile(file);
                }
            }
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
        }

        /// <summary>
        /// What the action printed: the message boxes and toasts it showed.
        /// </summary>
        protected static async Task<string> Printed(Func<Task> action)
        {
            TextWriter console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                await action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return printed.ToString();
        }

        protected static string[] Lines(string file)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var reader = new StreamReader(new IsolatedStorageFileStream(file, FileMode.Open, store)))
            {
                return reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        protected static void Steps(DateTimeOffset time, uint walk, uint run)
        {
            SenseRecorder.Record(new StepCounterReading(time, walk, TimeSpan.FromSeconds(walk / 2), run, TimeSpan.FromSeconds(run / 3)));
        }

        /// <summary>
        /// Does what the phone does when a task's trigger fires: creates its entry point's class by
        /// name, runs it and waits for its deferral.
        /// </summary>
        protected static async Task RunTask(string entryPoint)
        {
            var task = (IBackgroundTask)Activator.CreateInstance(Type.GetType(entryPoint, true));
            var instance = new BackgroundTaskInstance();
            task.Run(instance);
            await instance.Completed;
        }
    }
}
