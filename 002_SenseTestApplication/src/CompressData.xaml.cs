/*
 * Zips every file in the app's isolated storage into one archive named sense_<date-time>.zip, then
 * either hands it to the SendData page or opens an email with it attached. The constructor stamps
 * the name and queues DoCompress on the dispatcher. SharpZipLib's FastZip calls ProcessFileMethod
 * for each file it adds, which moves the progress bar and, at the last counted file, calls
 * CompressDone. The Source query value read in OnNavigatedTo picks the upload or email route, and
 * the one stored timestamp keeps the created archive name and the name passed on identical.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Phone.Controls;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.IO.IsolatedStorage; //header added for IsolatedStorageFile 
using Windows.ApplicationModel.Email;
using Windows.Storage;
using System.Threading.Tasks;
namespace SenseTestApplication
{
    public partial class CompressData : PhoneApplicationPage
    {
        /// <summary>
        /// Holds the Source query value; the exact text Upload selects the SendData route, and any
        /// other value selects the email route.
        /// </summary>
        private string navigationSource;             // For navigation handling       
        private const string _zipFileBody = "sense";
        private const string _zipFileSuffix = ".zip";
        private string _dateTime = "";
        /*Progress bar*/
        private int mUptoFileCount;
        /// <summary>
        /// Number of top-level files listed before zipping; it is the divisor for the progress
        /// percentage.
        /// </summary>
        private int _totalFileCount;
        private DateTime mPreviousTime = DateTime.Now;
        public CompressData()
        {
            InitializeComponent();
            TextBlockInfo.Text = "Compressing files...";
            progressBar1.Visibility = Visibility.Visible;
            DateTime zipFileCreationTime = DateTime.Now;
            // Builds a suffix such as _YYYY-MM-DD_hh-mm-ss, with every part after the year padded
            // to two digits, so 7 becomes 07; it contains no spaces or colons, so it can be part
            // of a file name.
            _dateTime = "_" + Convert.ToString(zipFileCreationTime.Year) + "-"
                   + string.Format("{0:00}", zipFileCreationTime.Month)
                   + "-" + string.Format("{0:00}", zipFileCreationTime.Day)
                   + "_" + string.Format("{0:00}", zipFileCreationTime.Hour) + "-"
                   + string.Format("{0:00}", zipFileCreationTime.Minute) + "-"
                   + string.Format("{0:00}", zipFileCreationTime.Second);
            DoCompress();
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            NavigationContext.QueryString.TryGetValue("Source", out navigationSource);
        }
        private void DoCompress()
        {
            // Queued on the dispatcher rather than run directly, so zipping starts only after the
            // constructor has returned.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    try
                    {
                        String[] files = isolatedStorageFile.GetFileNames();
                        if (files.Count() == 0)
                        {
                            MessageBox.Show("No Files to Zip");
                        }
                        else
                        {
                            string zipDirectory;
                            // The first file is opened only to read its full path from Name;
                            // everything up to and including the last backslash is the storage
                            // folder, e.g. a\b\x.txt gives a\b\. The name comes from GetFileNames,
                            // so OpenOrCreate finds an existing file.
                            IsolatedStorageFileStream firstFileStream = new IsolatedStorageFileStream(files[0], FileMode.OpenOrCreate, isolatedStorageFile);
                            zipDirectory = firstFileStream.Name;
                            int charLastIndex = zipDirectory.LastIndexOf('\\');
                            zipDirectory = zipDirectory.Substring(0, charLastIndex + 1);
                            SendData.resultZipDirectory = zipDirectory;
                            firstFileStream.Close();
                            // Counts only the top-level names GetFileNames returned, so the total
                            // is fixed before the archive itself exists.
                            _totalFileCount = files.Count();
                            FastZipEvents zipEvents = new FastZipEvents();
                            zipEvents.ProcessFile = new ProcessFileHandler(ProcessFileMethod); //initialize delegate
                            FastZip fastZip = new FastZip(zipEvents);
                            fastZip.CreateEmptyDirectories = true;
                            var zipFile = zipDirectory + _zipFileBody + _dateTime + _zipFileSuffix;
                            // Recursion is on, so subfolders are zipped too, and the archive is
                            // written into the same folder it is zipping.
                            fastZip.CreateZip(zipFile, zipDirectory, true, "");
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Failed to compress files: " + ex.Message);
                    }
                }
            });
        }
        private void ProcessFileMethod(object sender, ScanEventArgs args)
        {
            mUptoFileCount++;
            // This is integer division, so 3 of 4 files gives 75. CompressDone is called once,
            // when the count reaches the total; files past it (the zip itself, files in
            // subfolders) only add to the count.
            int percentCompleted = mUptoFileCount * 100 / _totalFileCount;
            bool lastFile = mUptoFileCount == _totalFileCount;
            // The bar update and CompressDone are reached through the dispatcher, since
            // ProcessFile is raised from inside FastZip's work.
            Dispatcher.BeginInvoke(() =>
            {
                progressBar1.Maximum = 100;
                progressBar1.Value = percentCompleted;
                if (lastFile)
                {
                    CompressDone();
                }
            });
        }
        private void ExitPage(object sender, System.Windows.RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }
        private void CompressDone()
        {
            string currZipFilename = _zipFileBody + _dateTime + _zipFileSuffix;
            // The upload route passes only the bare file name in the query string; the email route
            // drops this page from the back stack, starts composing and returns to MainPage.
            if (navigationSource.Equals("Upload"))
            {
                string url = "/SendData.xaml?FileName=" + currZipFilename;
                NavigationService.Navigate(new System.Uri(url, UriKind.Relative));
            }
            else
            {
                NavigationService.RemoveBackEntry();
                // SendEmail is async void and not awaited, so the Navigate below runs as soon as
                // SendEmail reaches its first await, not after the email is composed.
                SendEmail(currZipFilename);
                NavigationService.Navigate(new System.Uri("/MainPage.xaml", UriKind.Relative));
                NavigationService.RemoveBackEntry();
            }
        }
        /// <summary>   
        /// Send an email with the zipped file    
        /// </summary>    
        /// <param name="fileName">file name to send on email</param>    
        public async void SendEmail(string fileName)
        {
            // Create a new email message and add an explicit recipient  
            try
            {
                EmailMessage emailMessage = new EmailMessage();
                EmailRecipient recipient = new EmailRecipient("feedback@support.example");
                emailMessage.To.Add(recipient);
                emailMessage.Subject = "AppDataCollection";

                // Attach the zip file from local storage  
                EmailAttachment attachment = new EmailAttachment();
                attachment.FileName = fileName;
                // Reads the zip from the app's local folder by name through GetFile; a missing
                // file makes GetFileAsync throw, which ends in the catch below.
                attachment.Data = await GetFile(fileName);
                emailMessage.Attachments.Add(attachment);
                emailMessage.Body = "SensorcoreTestApplication feedback collected at " + System.DateTime.Now.ToString();
                await EmailManager.ShowComposeNewEmailAsync(emailMessage);
                // The archive is deleted only after the compose screen has been shown and that
                // await has returned.
                using (IsolatedStorageFile myStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    myStore.DeleteFile(fileName);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Error composing email" + ex.Message, "", MessageBoxButton.OK);
            }

        }        
        /// <summary>
        /// Wraps the local-folder lookup so SendEmail can await a StorageFile to use as the
        /// attachment data.
        /// </summary>
        private async Task<Windows.Storage.StorageFile> GetFile(string fileName)
        {
            return await ApplicationData.Current.LocalFolder.GetFileAsync(fileName);
        }
    }
}
