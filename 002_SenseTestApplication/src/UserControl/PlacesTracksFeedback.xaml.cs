/*
 * Saves free-text feedback about a map place or track to its own file in isolated storage. The
 * place description arrives in the query string from a pin's double tap and is kept in
 * placesTrackInfo until the save button is pressed. The record is then appended with a timestamp,
 * the box is cleared and the page returns to the previous page.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace SenseTestApplication.UserControl
{
    public partial class PlacesTracksFeedback : PhoneApplicationPage
    {
        /// <summary>
        /// This file is not in CreateStepActivityFiles' list, so it is never truncated there.
        /// </summary>
        private string _placesfeedbackFileName = "placestrackfeedback.txt";
        private string placesTrackInfo;

        public PlacesTracksFeedback()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            string instance = string.Empty;

            // PushPin escapes Description in the query string, and QueryString hands it back
            // unescaped. A missing value leaves placesTrackInfo null, which concatenates as empty.
            if (NavigationContext.QueryString.TryGetValue("Description", out instance))
            {
                placesTrackInfo = instance;
            }
        }

        private void SaveButtonClicked(object sender, RoutedEventArgs e)
        {
            // Each record starts with two blank lines, for example "\n\nFeedback on 05/03/2024
            // 14:07:09.123 PM\nPlaces/Tracks info: Home\nFeedback summary:wrong place".
            SaveFeedback("\n\nFeedback on " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff tt") + "\nPlaces/Tracks info: " + placesTrackInfo + "\nFeedback summary:" + FeedbackBox.Text);

            MessageBox.Show("Thankd you for the feedback. Your feedback is stored in the device. You can send all feedback data as email from \"Options menu->Send Feedback email\"");

            // to clear feedback box
            FeedbackBox.Text = "";

            // Unlike AppTriggerFeedback, this page keeps the app running and returns to the page
            // that opened it.
            NavigationService.GoBack();
        }

        private void SaveFeedback(string textToWrite)
        {

            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                System.IO.FileMode fileOpenMode;

                // An existing file is appended to, so records from earlier sessions stay in the
                // file.
                if (isolatedStorage.FileExists(_placesfeedbackFileName))
                {
                    fileOpenMode = System.IO.FileMode.Append;
                }
                else
                {
                    fileOpenMode = System.IO.FileMode.Create;
                }

                using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream(_placesfeedbackFileName, fileOpenMode, isolatedStorage))
                {
                    using (StreamWriter writer = new StreamWriter(rawStream))
                    {
                        // WriteLine ends the record with a newline, and the nested disposals flush
                        // and close the file.
                        writer.WriteLine(textToWrite);
                    }
                }
            }
        }

    }
}
