/*
 * Uploads a locally stored result file to a web endpoint in slices and shows the progress on this
 * page. OnNavigatedTo reads the file name from the query string before UploadFile runs. UploadFile
 * base64-encodes the whole file and keeps that text as UTF-16 bytes in _fullData. UploadFileChunk
 * then posts one 256 KiB slice at a time, and each completion handler starts the next slice.
 * _bytesUploaded is the shared cursor that moves the work forward.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Navigation;

namespace SenseTestApplication
{
    public partial class SendData : PhoneApplicationPage
    {
        /// <summary>
        /// 262144 bytes is even, so a slice never splits a two-byte UTF-16 character of the encoded
        /// text.
        /// </summary>
        private const int _CHUNK_SIZE = 1024 * 256;
        private const string _zipFileBody = "sense";
        private const string _zipFileSuffix = ".zip";
        private const string _UPLOAD_URI = "https://upload.example/dataupload/SenseUpload.php?lastchunk={0}&filename={1}&randomstr={2}&key={3}";
        /// <summary>
        /// Seeded once from the clock and shared by every instance of the page.
        /// </summary>
        private static Random _random = new Random((int)DateTime.Now.Ticks);
        private const string _KEY = "YOUR_UPLOAD_KEY";

        /// <summary>
        /// Created once per upload and sent unchanged in the query of every slice of that upload.
        /// </summary>
        private string _randomStr = "";
        private string _fileName = "";
        private long _bytesTotal;
        private long _bytesUploaded;
        private byte[] _fullData;

        /// <summary>
        /// The file name is appended directly to this prefix, so a non-empty value must end with a
        /// path separator.
        /// </summary>
        public static string resultZipDirectory = "";

        public SendData()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // prevent back during upload
            NavigationService.RemoveBackEntry();

            if (DeviceNetworkInformation.IsNetworkAvailable)
            {
                // The indexer throws if the page is opened without a FileName parameter.
                _fileName = NavigationContext.QueryString["FileName"];

                progressBar1.Visibility = Visibility.Visible;

                UploadFile();
            }
            else
            {
                TextBlockInfo.Text = "No internet connectivity. Result file is stored locally.";

                // show ok button
                BtnOk.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Each character is Floor(26 * r + 65) with r in [0, 1), so it falls in 65..90 and is
        /// always an uppercase A to Z letter.
        /// </summary>
        private string RandomString(int size)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < size; i++)
            {
                char ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * _random.NextDouble() + 65)));
                builder.Append(ch);
            }
            return builder.ToString();
        }

        private void UploadFile()
        {
            _randomStr = RandomString(21);
            
            if (resultZipDirectory + _fileName != null && resultZipDirectory + _fileName != "")
            {
                FileStream fs = new FileStream(resultZipDirectory + _fileName, FileMode.Open, FileAccess.Read);

                byte[] data = new byte[fs.Length];
                fs.Read(data, 0, Convert.ToInt32(fs.Length));
                // _fullData holds two bytes per base64 character, so a 3000-byte file becomes 4000
                // characters and 8000 bytes.
                _fullData = GetBytes(Convert.ToBase64String(data));
                fs.Close();
            }
            _bytesTotal = _fullData.Length;
            _bytesUploaded = 0;
            // The bar counts encoded UTF-16 bytes, not bytes of the original file.
            progressBar1.Maximum = (int)_bytesTotal;
            progressBar1.Minimum = 0;
            progressBar1.Value = 0;
            UploadFileChunk();
        }

        private void UploadFileChunk()
        {
            string serverUploadUri = "";
            // With a total of 600000, the first two slices send lastchunk=0; the third starts at
            // 524288, and 524288 + 262144 reaches the total, so it sends lastchunk=1 and carries
            // the last 75712 bytes.
            if (_bytesUploaded + _CHUNK_SIZE < _bytesTotal)
            {
                serverUploadUri = String.Format(_UPLOAD_URI, 0, _fileName, _randomStr, _KEY);
            }
            else
            {
                serverUploadUri = String.Format(_UPLOAD_URI, 1, _fileName, _randomStr, _KEY);
            }
            Uri url = new Uri(serverUploadUri, UriKind.Absolute);

            // Skip and Take simply return fewer bytes on the last slice.
            var chunkData = _fullData.Skip((int)_bytesUploaded).Take(_CHUNK_SIZE).ToArray();
            string s = GetString(chunkData);
            WebClient webClient = new WebClient();
            webClient.UploadStringCompleted += webClient_UploadStringCompleted;
            webClient.UploadStringAsync(url, "POST", s);
            // The cursor moves as soon as the request starts, so the completion handler already
            // sees the new position.
            _bytesUploaded += chunkData.Length;
            TextBlockInfo.Text = "Uploading... ";
        }

        void webClient_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                if (e.Error == null)
                {
                    // Dividing by 2 turns UTF-16 bytes into characters, so 524288 uploaded bytes
                    // are shown as 256KB.
                    TextBlockInfo.Text = "Uploading... " + (_bytesUploaded / 1024 / 2).ToString() + "KB" + " / " + (_bytesTotal / 1024 / 2).ToString() + "KB";
                    progressBar1.Value = (int)_bytesUploaded;

                    // Sending continues one request at a time until the cursor reaches the total.
                    // A failed slice stops the loop, and no retry is made.
                    if (_bytesUploaded < _bytesTotal)
                    {
                        UploadFileChunk();
                    }
                    else
                    {
                        TextBlockInfo.Text = "Upload completed!";

                        // show ok button
                        BtnOk.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    TextBlockInfo.Text = "Check internet connection and try again.";

                    // show ok button
                    BtnOk.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // On this path the OK button stays hidden and only the message is shown.
                string message = "Exception: " + ex.Message;
                TextBlockInfo.Text = message;
            }
        }

        /// <summary>
        /// Copies the raw UTF-16 code units of the string, two bytes per character, without any
        /// text encoding.
        /// </summary>
        private static byte[] GetBytes(string str)
        {
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Reverses GetBytes. An odd trailing byte would be dropped, but even slice sizes prevent
        /// that.
        /// </summary>
        private static string GetString(byte[] bytes)
        {
            char[] chars = new char[bytes.Length / sizeof(char)];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // The back stack is cleared around the navigation so Back does not return to a
            // finished upload page.
            NavigationService.RemoveBackEntry();
            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            NavigationService.RemoveBackEntry();
        }
    }
}
