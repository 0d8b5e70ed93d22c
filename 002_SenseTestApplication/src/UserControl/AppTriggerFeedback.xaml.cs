/*
 * Collects the user's correction for a background trigger and appends it to a feedback file in
 * isolated storage. The list shows the names of the SenseTrigger enum values. Tapping one writes a
 * single line that combines the trigger passed in the query string, the chosen button's text and a
 * timestamp. The page then shows a message and ends the app.
 */
using Microsoft.Phone.Controls;
using SenseTestApplication.Utils;
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace SenseTestApplication.UserControl
{
    public partial class AppTriggerFeedback : PhoneApplicationPage
    {
        /// <summary>
        /// The same file name is recreated empty by SenseTestAppSettings.CreateStepActivityFiles,
        /// so both must stay in step.
        /// </summary>
        private string _feedbackFileName = "activityfeedback.txt";
        private string triggeredActivity;

        public AppTriggerFeedback()
        {
            InitializeComponent();

            // Enum.GetNames yields the value names as strings, in declaration order.
            listBox.ItemsSource = Enum.GetNames(typeof(BackgroundTaskUtils.SenseTrigger));
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The page that was shown before this one is removed from the back stack.
            NavigationService.RemoveBackEntry();

            string instance = string.Empty;

            // If TriggerName is missing, triggeredActivity stays null and is written as an empty
            // string.
            if (NavigationContext.QueryString.TryGetValue("TriggerName", out instance))
            {
                triggeredActivity = instance;
            }
        }

        private void Activity_click(object sender, RoutedEventArgs e)
        {
            Button clickedBtn = sender as Button;

            // The format mixes a 24-hour clock with an AM/PM marker, for example 05/03/2024
            // 14:07:09.123 PM.
            SaveFeedback(triggeredActivity + " but expected or not generated activity \"" + clickedBtn.Content + "\". " + "Current time " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff tt"));

            MessageBox.Show("Thankd you for the feedback. Your feedback is stored in the device. You can send all feedback data as email from \"SenseTestApplication->Options menu->Send Feedback email\"");
            // MessageBox.Show blocks until it is dismissed, so the app ends only after the user
            // has read the message.
            App.Current.Terminate();
        }

        private void SaveFeedback(string textToWrite)
        {

            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                System.IO.FileMode fileOpenMode;

                // Append writes at the end of the file, so earlier feedback lines are kept.
                if (isolatedStorage.FileExists(_feedbackFileName))
                {
                    fileOpenMode = System.IO.FileMode.Append;
                }
                else
                {
                    fileOpenMode = System.IO.FileMode.Create;
                }

                using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream(_feedbackFileName, fileOpenMode, isolatedStorage))
                {
                    using (StreamWriter writer = new StreamWriter(rawStream))
                    {
                        // Disposing the writer flushes the line, and disposing the stream closes
                        // the file before the store is released.
                        writer.WriteLine(textToWrite);
                    }
                }
            }
        }
    }
}
