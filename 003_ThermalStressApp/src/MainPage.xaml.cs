/*
 * Drives a phone stress page whose check boxes and sliders start or stop kinds of load: up to
 * eight CPU threads that alternate busy and idle phases, repeated disk write-read-delete cycles, a
 * polling location watcher, a looping web download, a looping cloud blob upload, front or back
 * camera capture to isolated storage, and stacks of Direct3D drawing surfaces. The CPU, disk,
 * location and download work each run on their own thread, and are stopped by Thread.Abort, by a
 * shared bool flag their loop checks, or by the flag and then Abort. The upload runs as a chain of
 * blob client callbacks ended by a flag. Worker code reaches the UI only through
 * Dispatcher.BeginInvoke. The CPU workers read the static TimerFrequency set by the constructor
 * and the static load_sequence_duration, so the constructor must run before any slider starts a
 * thread.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Device.Location;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO;
using Windows.Storage;
using System.Threading;
using System.Windows.Media;
using Windows.Media.Capture;
using System.Windows.Threading;
using System.Diagnostics;
using Microsoft.Samples.WindowsPhoneCloud.StorageClient;
using Microsoft.Phone.Info;
using Microsoft.Devices;
using System.Windows.Media.Animation;
using SilverlightDirect3DInterop1Comp;
using Windows.Foundation;

namespace ThermalStressApp
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Storage for all of the threads
        private Thread t1;
        private Thread t2;
        private Thread t3;
        private Thread t4;
        private Thread t5;
        private Thread t6;
        private Thread t7;
        private Thread t8;


        private Thread locationThread;
        private Thread webClientThread;
        private Thread diskIOThread;
        private Thread networkUploadThread;

        // Uploads a few MB
        byte[] dummyData_Upload = new byte[262144];
        /// <summary>
        /// Wraps the 262144-byte (256 KiB) dummyData_Upload array; a new stream over it is made
        /// before each upload cycle in NetworkUploadHelper.
        /// </summary>
        MemoryStream uploadStream;

        // Writes/reads a few MB
        char[] dummyData_disk = new char[262144];
        
        /// <summary>
        /// Set by CheckBox_Checked_1 and cleared by CPUCheck_Unchecked_1.
        /// </summary>
        public bool full_boost;        // Boost used when CPU has been selected on app start

        private PhotoCamera cam;
        private GeoCoordinateWatcher watcher;
        /// <summary>
        /// Stopwatch ticks per second, copied once in the constructor; doWork divides it by 1000 to
        /// get ticks per millisecond, e.g. a 10,000,000 Hz timer gives 10,000 ticks per ms.
        /// </summary>
        public static long TimerFrequency;

        /// <summary>
        /// Each camera has its own source and sink pair, built anew on every check and detached
        /// again on uncheck.
        /// </summary>
        private CaptureSource back_captureSource;
        private CaptureSource front_captureSource;
        private VideoCaptureDevice videoCaptureDevice;
        private MediaCapture m_mediaCapture;        // Necessities to enable video recording
        private IsolatedStorageFileStream isoVideoFile;
        private FileSink back_fileSink;
        private FileSink front_fileSink;
        /// <summary>
        /// Isolated storage file names that the back and front FileSink objects record into.
        /// </summary>
        string isoVideoFileName = "CameraMovie.mp4";
        string isoFrontVideoFileName = "FrontCameraMovie.mp4";
        
        // Variables for the drawing surfaces
        private Direct3DInterop m_d3dInterop;
        private Direct3DInterop m_d3dInterop5;
        private Direct3DInterop m_d3dInterop1;
        private Direct3DInterop m_d3dInterop2;
        private Direct3DInterop m_d3dInterop3;
        private Direct3DInterop m_d3dInterop4; 
        private Direct3DInterop m_d3dInterop6;
        private Direct3DInterop m_d3dInterop7;
        private Direct3DInterop m_d3dInterop8;
        private Direct3DInterop m_d3dInterop9;
        private Direct3DInterop m_d3dInterop10;
        private Direct3DInterop m_d3dInterop11;
        private Direct3DInterop m_d3dInterop12;
        private Direct3DInterop m_d3dInterop13;
        private Direct3DInterop m_d3dInterop14;
        private Direct3DInterop m_d3dInterop15;
        private Direct3DInterop m_d3dInterop16;
        private Direct3DInterop m_d3dInterop17;
        private Direct3DInterop m_d3dInterop18;
        private Direct3DInterop m_d3dInterop19;

        /// <summary>
        /// Most recently created surface; both box-building loops reuse this field and m_d3dInt,
        /// and keep each surface through ds_pointer or ds_pointer_slider.
        /// </summary>
        private DrawingSurface draw_sf;
        private Direct3DInterop m_d3dInt;
        private short rowshift;                     // For transform positioning for GPU boxes
        private short rowshift_slider;              // For transform positioning for GPU_load slider boxes
        private UInt16 ds_counter;                  // Used to keep track of the number of GPU_boxes added
        private UInt16 ds_counter_slider;           // Used to keep track of the number of GPU_load_slider boxes added
        /// <summary>
        /// Hold the surfaces added by number_of_GPU_boxes and GPU_load_ValueChanged so they can be
        /// removed on the next change; the text box handler caps its count at 9.
        /// </summary>
        private DrawingSurface[] ds_pointer = new DrawingSurface[100];
        private DrawingSurface[] ds_pointer_slider = new DrawingSurface[100];
        /// <summary>
        /// Box count parsed from GPU_boxes, counted down to 0 while surfaces are added.
        /// </summary>
        private UInt16 nbr_of_boxes;
        private UInt16 nbr_of_boxes_1;

        /// <summary>
        /// Loop flag for doDiskWork, written on the UI thread and read by the disk thread.
        /// </summary>
        private bool runDiskThread;

        /// <summary>
        /// Checked after each upload completes; false ends the upload chain and leads to the
        /// NetworkUpload check box being enabled again.
        /// </summary>
        private bool continueBlobUpload = true;

        // Variables for cloud storage/blobs
        CloudBlobClient bc;
        /// <summary>
        /// Container and blob references are set on the upload callbacks and reused by every
        /// NetworkUploadHelper call.
        /// </summary>
        ICloudBlobContainer cbc;
        ICloudBlob blob;        
         
        /// <summary>
        /// Fills the payload buffers with the letter a (byte 97 and char 'a') and captures the
        /// timer frequency used by doWork.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            // Fill up the dummyData arrays
            for (int i = 0; i < dummyData_Upload.Length; i++)
            {
                dummyData_Upload[i] = 97;
            }
            for (int i = 0; i < dummyData_disk.Length; i++)
            {
                dummyData_disk[i] = 'a';
            }

            // Must be set before any doWork thread starts, since doWork divides by TimerFrequency
            // / 1000.
            TimerFrequency = Stopwatch.Frequency;
        } // end of MainPage constructor


        /// <summary>
        /// Starts front-camera capture into FrontCameraMovie.mp4 and shows it in the viewfinder,
        /// then locks both camera check boxes for 15 seconds.
        /// </summary>
        private void CameraCheck_Checked(object sender, RoutedEventArgs e)
        {
            System.Collections.ObjectModel.ReadOnlyCollection<VideoCaptureDevice> videoCaptureDevices;
            int deviceCount;
            int j;

            // Only one camera is shown at a time; clearing BackCamera raises its Unchecked event
            // before the front source takes the VideoBrush.
            if (BackCamera.IsChecked.Value)
            {
                BackCamera.IsChecked = false;
            }

            if (Microsoft.Devices.Camera.IsCameraTypeSupported(CameraType.FrontFacing))
            {
                front_captureSource = new CaptureSource();
                front_fileSink = new FileSink();
                videoCaptureDevices = CaptureDeviceConfiguration.GetAvailableVideoCaptureDevices();
                VideoCaptureDevice vcd = videoCaptureDevices[0];

                deviceCount = videoCaptureDevices.Count;

                // Every device that is not the default one overwrites the choice, so the last
                // non-default device in the list wins; with only a default device, no device is
                // assigned here.
                for (j = 0; j < deviceCount; j++)
                {
                    // Default to the Front Camera because there are so many phones that don't have one
                    if (!videoCaptureDevices[j].IsDefaultDevice)
                    {
                        front_captureSource.VideoCaptureDevice = videoCaptureDevices[j];
                    }
                }

                // The sink is tied to the source before Start, so the capture is written to the
                // isolated storage file while it runs.
                front_fileSink.CaptureSource = front_captureSource;
                front_fileSink.IsolatedStorageFileName = isoFrontVideoFileName;

                viewfinderCanvas.Visibility = Visibility.Visible;       // Make sure the VideoBrush is active
                viewfinderBrush.SetSource(front_captureSource);

                front_captureSource.Start();
            } // end of if-statement to see if phone has front-facing camera

            // Each call starts its own one-shot timer; whichever ticks first re-enables both
            // boxes.
            DisableButtonForTime(BackCamera, 15);
            DisableButtonForTime(CameraCheck, 15);
        } // end of CameraCheck_Checked
        
      
        // Disables the check box and starts a timer that re-enables the camera buttons
        private void DisableButtonForTime(CheckBox cb, int disableTimeInSeconds)
        {
            // Each call makes a separate DispatcherTimer, so two calls give two ticks, each of
            // which enables both camera boxes whatever box was passed in.
            cb.IsEnabled = false;
            DispatcherTimer enableButtonTimer = new DispatcherTimer();
            enableButtonTimer.Interval = new TimeSpan(0, 0, disableTimeInSeconds);
            enableButtonTimer.Tick += enableCameraButtonsTimer_Tick;
            enableButtonTimer.Start();
        }

        // Enables the camera buttons and turns off DispatcherTimer
        private void enableCameraButtonsTimer_Tick(object sender, EventArgs e)
        {
            CameraCheck.IsEnabled = true;
            BackCamera.IsEnabled = true;
            // Stopping the timer that raised this Tick makes each timer fire once.
            DispatcherTimer t = (DispatcherTimer)sender;
            t.Stop();
        }


        private void CameraCheck_Unchecked_1(object sender, RoutedEventArgs e)
        {
            // The source is stopped before the sink is detached, so the sink is never changed
            // while capturing. Without a front camera, CameraCheck_Checked made neither.
            if (Microsoft.Devices.Camera.IsCameraTypeSupported(CameraType.FrontFacing))
            {
                front_captureSource.Stop();

                front_fileSink.CaptureSource = null;
                front_fileSink.IsolatedStorageFileName = null;
            }

            viewfinderCanvas.Visibility = Visibility.Collapsed;     // Stop viewing from the VideoBrush        
        }


        // TO CHANGE THE DESIGN OF THE CANVAS IN THE XAML/.CS FILE
        private void Display_color_Checked(object sender, RoutedEventArgs e)
        {
            // Opaque pale-yellow background (A 255, R 245, G 234, B 176); unchecking restores the
            // darker 137, 131, 100.
            LayoutRoot.Background = new SolidColorBrush(Color.FromArgb(255, 245, 234, 176));
        }

        /// <summary>
        /// Rebuilds the column of slider-driven drawing surfaces: one 120 by 250 surface per full
        /// 10 of the slider value, e.g. 35 gives 3 surfaces.
        /// </summary>
        private void GPU_load_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            // The cast truncates toward zero, so values below 10 give no surfaces. This local
            // hides the nbr_of_boxes field.
            ushort nbr_of_boxes = (ushort)(e.NewValue / 10);

            // Walks the array from index ds_counter_slider down to 0, removing each entry, and
            // leaves the counter at 0 so the new surfaces refill the array from index 0.
            while (ds_counter_slider > 0)
            {
                LayoutRoot.Children.Remove(ds_pointer_slider[ds_counter_slider--]);
                if (ds_counter_slider == 0)
                {
                    LayoutRoot.Children.Remove(ds_pointer_slider[ds_counter_slider]);
                }
            }

            // Each new surface sits 200 pixels lower than the last, by shrinking the negative top
            // margin and the bottom margin together.
            rowshift_slider = 0;
            while (nbr_of_boxes > 0)
            {
                draw_sf = new DrawingSurface();

                draw_sf.Opacity = .70;
                draw_sf.Height = 250;
                draw_sf.Width = 120;
                Canvas.SetZIndex(draw_sf, -19);
                // Box k (from 0) gets top margin 200k − 200 and bottom 436 − 200k: -200/436 for
                // the first, 0/236 for the second.
                draw_sf.Margin = new Thickness(350, -(200 - rowshift_slider), 0, 436 - rowshift_slider);
                Grid.SetRow(draw_sf, 1);
                Grid.SetRowSpan(draw_sf, 1);            //required
                Grid.SetColumn(draw_sf, 0);
                Grid.SetColumnSpan(draw_sf, 1);         // required
                draw_sf.Visibility = Visibility.Visible;
                draw_sf.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                draw_sf.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                LayoutRoot.Children.Add(draw_sf);
                
                m_d3dInt = new Direct3DInterop();
                m_d3dInt.WindowBounds = new Windows.Foundation.Size((float)draw_sf.Width, (float)draw_sf.Height);
                // Pixel size is the logical size times ScaleFactor / 100, rounded half up; at a
                // scale factor of 150 a 120 by 250 surface renders at 180 by 375.
                m_d3dInt.NativeResolution = new Windows.Foundation.Size((float)(Math.Floor(draw_sf.Width * Application.Current.Host.Content.ScaleFactor / 100.0 + 0.5)), (float)(Math.Floor(draw_sf.Height * Application.Current.Host.Content.ScaleFactor / 100.0 + 0.5)));
                m_d3dInt.RenderResolution = m_d3dInt.NativeResolution;
                draw_sf.SetContentProvider(m_d3dInt.CreateContentProvider());
                // Recorded for removal on the next slider change; the array holds 100 entries.
                ds_pointer_slider[ds_counter_slider++] = draw_sf;

                nbr_of_boxes--;
                rowshift_slider += 200;
            }            
        }        

        private void Display_color_Unchecked_1(object sender, RoutedEventArgs e)
        {
            LayoutRoot.Background = new SolidColorBrush(Color.FromArgb(255, 137, 131, 100));
        }


        /// <summary>
        /// Starts a new polling thread on each check; it runs until Location_Unchecked_1 aborts it.
        /// </summary>
        private void Location_Checked_1(object sender, RoutedEventArgs e)
        {
            locationThread = new Thread(new ThreadStart(doLocationWork));
            locationThread.Start();
        }
        
        private void Location_Unchecked_1(object sender, RoutedEventArgs e)
        {
            // Abort is the only way the polling loop ends. The watcher is stopped, and the next
            // thread reuses it and starts it again.
            locationThread.Abort();
            if (watcher != null)
            {
                watcher.Stop();
            }
        }

        // Continually asks the OS for location updates. Be sure to update the location capability in WMAppManifest.xml
        private void doLocationWork()
        {
            // The watcher is made once with high accuracy and reused across check and uncheck
            // cycles.
            if (watcher == null)
            {
                watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High);
            }
            // Put the watcher in continuous mode
            watcher.Start(true);

            long lastLocTimestamp;
            // The first timestamp is the baseline, so only a changed fix updates the status text.
            lastLocTimestamp = watcher.Position.Timestamp.LocalDateTime.Ticks;
            while (true)
            {
                GeoPosition<GeoCoordinate> loc = watcher.Position;
                // Compares local-time ticks of the fix timestamps; any change, not only a later
                // one, counts as a new location.
                if (loc.Timestamp.LocalDateTime.Ticks != lastLocTimestamp)
                {
                    lastLocTimestamp = loc.Timestamp.LocalDateTime.Ticks;
                    // New Location
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        // loc is a fresh local on each pass, so the queued UI update shows the fix
                        // it was raised for.
                        txtStatus.Text = "Loc update at: " + loc.Timestamp.LocalDateTime.ToString();
                    });
                }
                Thread.Sleep(250);// check every quarter second for new updates
            }
        }
        

        // This method will write and then read from the temporary IsolatedStorageFile as fast as it possibly can
        private void Disk_Checked_1(object sender, RoutedEventArgs e)
        {
            // Blocks the UI thread in 100 ms steps until a previous disk thread has ended, so two
            // threads never work on testFile.txt together.
            if (diskIOThread != null)
            {
                while (diskIOThread.IsAlive)
                    Thread.Sleep(100);
            }

            diskIOThread = new Thread(new ThreadStart(doDiskWork));
            diskIOThread.IsBackground = true;
            // The flag is set before Start so the new thread's loop does not exit at once.
            runDiskThread = true;
            diskIOThread.Start();            
        }       

        private void Disk_Unchecked_1(object sender, RoutedEventArgs e)
        {
            // Clearing the flag first lets the current write-read-delete pass finish; after 250 ms
            // the thread is aborted whether or not it has ended.
            runDiskThread = false;
            Thread.Sleep(250);

            diskIOThread.Abort();
        }

        // Currently this method is really slow, wastes OS resources and the file size on disk has no effect on the thermal performance in the foreground
        private void doDiskWork()
        {
            // Each pass appends 262144 characters of 'a' to testFile.txt, reads the whole file
            // back and deletes it, so the file holds one pass of data at a time.
            IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
            string fileName = "testFile.txt";
            
            while (runDiskThread)
            {
                // Append mode creates the file when it is missing, which it is at the start of
                // every pass after the delete.
                using (StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(fileName, FileMode.Append, iso)))                
                {
                    writer.Write(dummyData_disk);
                    writer.Close();
                }

                // The writer is closed before the file is opened for reading, and the reader
                // before the delete, by their using blocks.
                using (StreamReader reader = new StreamReader(new IsolatedStorageFileStream(fileName, FileMode.Open, iso)))
                {
                    reader.ReadToEnd();
                    reader.Close();
                }

                iso.DeleteFile(fileName);

                // Don't need to sleep the thread
            }             
        }


        private void NetworkCheck_Checked(object sender, RoutedEventArgs e)
        {
            // Each check starts a new download thread; NetworkCheck_Unchecked_1 aborts the one
            // last stored here.
            webClientThread = new Thread(new ThreadStart(webClientDownloadThread));
            webClientThread.Start();
        }

        //This webclient thread is likely to complete quickly depending on the size file that is requested.
        //Note, it changed markedly depending on the particular file requested.
        public static void webClientDownloadThread() 
        {
            // Downloads the same string over and over: start an async download, wait in 1 second
            // steps while IsBusy, then loop; the thread ends only through Abort.
            WebClient webClient = new WebClient();
            // IsBusy turns false once each download completes, so this loop keeps restarting it.
            while (!webClient.IsBusy)
            {
                webClient.DownloadStringAsync(new Uri("http://facebooktoolkit.codeplex.com/downloads/get/103960"));
                while(webClient.IsBusy)
                    Thread.Sleep(1000);
            }
        }


        private void NetworkCheck_Unchecked_1(object sender, RoutedEventArgs e)
        {
            // The field is cleared so the next check starts from a fresh thread.
            webClientThread.Abort();
            webClientThread = null;
        }
                      

        /// <summary>
        /// Starts back-camera capture into CameraMovie.mp4 and locks both camera boxes for 15
        /// seconds.
        /// </summary>
        private void BackCamera_Checked_1(object sender, RoutedEventArgs e)
        {
            // Clearing CameraCheck raises its Unchecked event before the back source takes the
            // VideoBrush.
            if (CameraCheck.IsChecked.Value)
            {
                CameraCheck.IsChecked = false;
            }
            // Disable buttons for 15 seconds to make sure Camera has started up before letting the student press the wrong buttons
            CameraCheck.IsEnabled = false;
            BackCamera.IsEnabled = false;

            if (Microsoft.Devices.Camera.IsCameraTypeSupported(CameraType.Primary))
            {
                back_captureSource = new CaptureSource();
                back_fileSink = new FileSink();

                // The sink is attached before Start so the capture records into the isolated
                // storage file.
                back_fileSink.CaptureSource = back_captureSource;
                back_fileSink.IsolatedStorageFileName = isoVideoFileName;

                viewfinderCanvas.Visibility = Visibility.Visible;       // Make sure the VideoBrush is active
                viewfinderBrush.SetSource(back_captureSource);

                back_captureSource.Start();

                // Re-enable control buttons after 15 seconds
                DispatcherTimer enableButtonTimer = new DispatcherTimer();
                // Same one-shot 15 second timer as DisableButtonForTime; the tick handler stops it
                // and enables both boxes.
                enableButtonTimer.Interval = new TimeSpan(0, 0, 15);
                enableButtonTimer.Tick += enableCameraButtonsTimer_Tick;
                enableButtonTimer.Start();
            } // end of if-statement to see if phone has back camera
        }

        private void BackCamera_Unchecked_1(object sender, RoutedEventArgs e)
        {
            // Stop comes before the sink is detached; the sink and source are built again on the
            // next check.
            back_captureSource.Stop();

            back_fileSink.CaptureSource = null;
            back_fileSink.IsolatedStorageFileName = null;
            cam = null;

            viewfinderCanvas.Visibility = Visibility.Collapsed;     // Stop viewing from the VideoBrush 
        }

        #region microsoft cloud blob code: http://microsoft.com/ccsstorage
        // Microsoft Windows Azure code for using cloud blobs
        // http://social.msdn.microsoft.com/Forums/en/windowsazuredata/thread/e594adc8-d8d3-45df-b0d8-2f994be4444b

        private void NetworkUpload_Checked_1(object sender, RoutedEventArgs e)
        {
            // A new worker thread runs on each check; the rest of the upload chain continues on
            // the blob client's callbacks.
            networkUploadThread = new Thread(new ThreadStart(NetworkUploadWorker));
            // Set before Start so the first completed upload schedules another.
            continueBlobUpload = true;
            networkUploadThread.Start();
        }

        private void NetworkUpload_Unchecked_1(object sender, RoutedEventArgs e)
        {
            continueBlobUpload = false;
            // Stays disabled until the final upload callback enables it on the UI thread, so a new
            // chain cannot start while the old one is still finishing.
            NetworkUpload.IsEnabled = false;
        }

        private void NetworkUploadWorker()
        {
            // Builds the client with account-and-key credentials, then asks for container hello to
            // be created if it does not exist; only when that completes is blob foo referenced and
            // the first upload cycle started.
            bc = new CloudBlobClient("http://YOUR_STORAGE_ACCOUNT.blob.core.windows.net/",
                new Microsoft.Samples.WindowsPhoneCloud.StorageClient.Credentials.StorageCredentialsAccountAndKey("YOUR_STORAGE_ACCOUNT", "YOUR_STORAGE_ACCOUNT_KEY"));

            cbc = bc.GetContainerReference("hello");
            cbc.CreateIfNotExist(false, (cic_response) =>
            {
                // make a blob
                blob = cbc.GetBlobReference("foo");
                NetworkUploadHelper();
            });
        }

        /// <summary>
        /// One upload cycle: delete the blob, upload the 256 KiB buffer, post the outcome to
        /// txtStatus_Upload, then call itself from the upload callback while continueBlobUpload is
        /// true.
        /// </summary>
        private void NetworkUploadHelper()
        {
            //delete old data, if any
            blob.Delete(false, (blobDeleteResponse) =>
            {
                // A new stream over the same array is made each cycle, so every upload starts at
                // position 0.
                uploadStream = new MemoryStream(dummyData_Upload);

                blob.UploadFromStream(uploadStream, (uploadResponse) =>
                {
                    // A false Response marks a failed upload; either way the time is posted and
                    // the chain goes on or stops by the flag.
                    if (uploadResponse.Response == false)
                    {
                        this.Dispatcher.BeginInvoke(() =>
                        {
                            txtStatus_Upload.Text = "Failed ntwk upld on: " + DateTime.Now.ToLongTimeString();
                        });
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(() =>
                        {
                            txtStatus_Upload.Text = "Last ntwk upld on: " + DateTime.Now.ToLongTimeString();
                        });
                    }
                    if (continueBlobUpload == true)
                    {
                        // Forces a full collection between cycles; GetTotalMemory(true) also waits
                        // for collection before returning.
                        GC.Collect();
                        GC.GetTotalMemory(true);
                        // The next cycle starts from within this callback, so uploads run back to
                        // back with no delay.
                        NetworkUploadHelper();       // Currently using about 30KB/s while uploading text (even with SSL disabled)
                    } // end if-statement to continue upload
                    else
                    {
                        // On stop, the check box is enabled and memory collected on the UI thread.
                        this.Dispatcher.BeginInvoke(() =>
                        {
                            NetworkUpload.IsEnabled = true;
                            GC.Collect();
                            GC.GetTotalMemory(true);
                        });
                    }
                });
            });
        } // end NetworkUploadHelper

        #endregion microsoft cloud blob code: http://microsoft.com/ccsstorage

        #region ON_OFF_THREAD_METHOD_TO_LOAD_CPU
        /*These function create the threads required to load the processor using an on/off duty cycle and the value from the enabling slider. 
         * Example: If the slider is set to 75%, the opposite slider values to the thread's value and a 100ms trial duration will produce a thread duty cycle of: 
         * load: 75ms
         * off: 25ms
         * The on-off thread duty cycles are load_sequence_duration/100 time the slider value and 100ms-sliderValue determined in doWork. 
         */


        // Have to create a method for each thread
        private void Load_Thread_1(int load)
        {
            // An existing thread is always aborted first; a new one starts only for a non-zero
            // load, while load 0 just clears the field. With no thread yet, one starts even for
            // load 0, which then spends almost all of each 150 ms period asleep.
            if (t1 != null)
            {
                t1.Abort();
                if (load == 0)
                {
                    t1 = null;
                }
                else
                {
                    t1 = new Thread(new ParameterizedThreadStart(doWork));
                    t1.IsBackground = true;
                    t1.Start(load);
                }
            }
            else
            {
                t1 = new Thread(new ParameterizedThreadStart(doWork));
                t1.IsBackground = true;
                t1.Start(load);
            }
        }

        /// <summary>
        /// Same pattern as Load_Thread_1 for t2; only a thread started when t2 was null gets a
        /// name.
        /// </summary>
        private void Load_Thread_2(int load)
        {
            if (t2 != null)
            {
                t2.Abort();
                if (load == 0)
                {
                    t2 = null;
                }
                else
                {
                    t2 = new Thread(new ParameterizedThreadStart(doWork));
                    t2.IsBackground = true;
                    t2.Start(load);
                }
            }
            else
            {
                t2 = new Thread(new ParameterizedThreadStart(doWork));
                t2.Name = "Load_Thread_2";
                t2.IsBackground = true;
                t2.Start(load);
            }
        }

        private void Load_Thread_3(int load)
        {
            if (t3 != null)
            {
                t3.Abort();
                if (load == 0)
                {
                    t3 = null;
                }
                else
                {
                    t3 = new Thread(new ParameterizedThreadStart(doWork));
                    t3.IsBackground = true;
                    t3.Start(load);
                }
            }
            else
            {
                t3 = new Thread(new ParameterizedThreadStart(doWork));
                t3.IsBackground = true;
                t3.Start(load);
            }
        }

        private void Load_Thread_4(int load)
        {
            if (t4 != null)
            {
                t4.Abort();
                if (load == 0)
                {
                    t4 = null;
                }
                else
                {
                    t4 = new Thread(new ParameterizedThreadStart(doWork));
                    t4.IsBackground = true;
                    t4.Start(load);
                }
            }
            else
            {
                t4 = new Thread(new ParameterizedThreadStart(doWork));
                t4.IsBackground = true;
                t4.Start(load);
            }
        }

        private void Load_Thread_5(int load)
        {
            if (t5 != null)
            {
                t5.Abort();
                if (load == 0)
                {
                    t5 = null;
                }
                else
                {
                    t5 = new Thread(new ParameterizedThreadStart(doWork));
                    t5.IsBackground = true;
                    t5.Start(load);
                }
            }
            else
            {
                t5 = new Thread(new ParameterizedThreadStart(doWork));
                t5.IsBackground = true;
                t5.Start(load);
            }
        }

        private void Load_Thread_6(int load)
        {
            if (t6 != null)
            {
                t6.Abort();
                if (load == 0)
                {
                    t6 = null;
                }
                else
                {
                    t6 = new Thread(new ParameterizedThreadStart(doWork));
                    t6.IsBackground = true;
                    t6.Start(load);
                }
            }
            else
            {
                t6 = new Thread(new ParameterizedThreadStart(doWork));
                t6.IsBackground = true;
                t6.Start(load);
            }
        }

        private void Load_Thread_7(int load)
        {
            if (t7 != null)
            {
                t7.Abort();
                if (load == 0)
                {
                    t7 = null;
                }
                else
                {
                    t7 = new Thread(new ParameterizedThreadStart(doWork));
                    t7.IsBackground = true;
                    t7.Start(load);
                }
            }
            else
            {
                t7 = new Thread(new ParameterizedThreadStart(doWork));
                t7.IsBackground = true;
                t7.Start(load);
            }
        }

        private void Load_Thread_8(int load)
        {
            if (t8 != null)
            {
                t8.Abort();
                if (load == 0)
                {
                    t8 = null;
                }
                else
                {
                    t8 = new Thread(new ParameterizedThreadStart(doWork));
                    t8.IsBackground = true;
                    t8.Start(load);
                }
            }
            else
            {
                t8 = new Thread(new ParameterizedThreadStart(doWork));
                t8.IsBackground = true;
                t8.Start(load);
            }
        }

        /// <summary>
        /// The busy phase is load ms and the idle phase 150 − load ms, so the period stays 150 ms;
        /// slider 100 gives load 150 and no idle phase.
        /// </summary>
        public static double load_sequence_duration = 150;         // Total (on + off) duration in ms

        // The thread_x_load values change the load sequence duration accordingly
        private void Slider_1_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            // Maps the slider value to busy milliseconds: 40 gives 40 × 1.5 = 60 ms busy and 90 ms
            // idle.
            double load_based_on_slider = e.NewValue * (load_sequence_duration / 100);
            // The byte cast drops the fraction for display, e.g. 62.7 shows as 62.
            t_1_txt_box.Text = Convert.ToString((byte)e.NewValue);
            // The int cast truncates, e.g. slider 33.5 gives 50.25 and load 50.
            Load_Thread_1((int)load_based_on_slider);  
        }

        private void Slider_2_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            double load_based_on_slider = e.NewValue * (load_sequence_duration / 100);
            t_2_txt_box.Text = Convert.ToString((byte)e.NewValue);
            Load_Thread_2((int)load_based_on_slider);  
        }

        private void Slider_3_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            double load_based_on_slider = e.NewValue * (load_sequence_duration / 100);
            t_3_txt_box.Text = Convert.ToString((byte)e.NewValue);
            Load_Thread_3((int)load_based_on_slider);  
        }

        private void Slider_4_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            double load_based_on_slider = e.NewValue * (load_sequence_duration / 100);
            t_4_txt_box.Text = Convert.ToString((byte)e.NewValue);
            Load_Thread_4((int)load_based_on_slider);  
        }

        private void Slider_5_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            double load_based_on_slider = e.NewValue * (load_sequence_duration / 100);
            t_5_txt_box.Text = Convert.ToString((byte)e.NewValue);
            Load_Thread_5((int)load_based_on_slider);
        }

        private void Slider_6_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            double load_based_on_slider = e.NewValue * (load_sequence_duration / 100);
            t_6_txt_box.Text = Convert.ToString((byte)e.NewValue);
            Load_Thread_6((int)load_based_on_slider);
        }

        private void Slider_7_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            double load_based_on_slider = e.NewValue * (load_sequence_duration / 100);
            t_7_txt_box.Text = Convert.ToString((byte)e.NewValue);
            Load_Thread_7((int)load_based_on_slider);
        }

        private void Slider_8_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            double load_based_on_slider = e.NewValue * (load_sequence_duration / 100);
            t_8_txt_box.Text = Convert.ToString((byte)e.NewValue);
            Load_Thread_8((int)load_based_on_slider);
        }

        /// <summary>
        /// No thread is started here; only the eight slider values and full_boost change.
        /// </summary>
        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            thread_1_load.Value = 100;
            thread_2_load.Value = 100;
            thread_3_load.Value = 100;
            thread_4_load.Value = 100;
            thread_5_load.Value = 100;
            thread_6_load.Value = 100;
            thread_7_load.Value = 100;
            thread_8_load.Value = 100;
            full_boost = true;
        }

        private void CPUCheck_Unchecked_1(object sender, RoutedEventArgs e)
        {
            // Every slider goes to 0, the value at which each Load_Thread_N method aborts its
            // thread and leaves the field null.
            full_boost = false;
            thread_1_load.Value = 0;
            thread_2_load.Value = 0;
            thread_3_load.Value = 0;
            thread_4_load.Value = 0;
            thread_5_load.Value = 0;
            thread_6_load.Value = 0;
            thread_7_load.Value = 0;
            thread_8_load.Value = 0;
        }

        // This method will have the threads operate at full capacity for a period of time and then they will sleep or do something else for a period of time
        // This value is then based on the slider value selected * the load_sequence length
        private static void doWork(object load)
        {           
            long tick_total;
            bool doThreadWork = true;

            // One stopwatch times both phases; it is Reset after each phase and started again for
            // the next.
            Stopwatch stopwatch = new Stopwatch();
            // Scratch matrix for the busy phase; only row 0, columns 0 to 99, is written.
            double[,] matrix = new double[10, 7500];
            

            // Runs until the thread is aborted by its Load_Thread_N method.
            while (true)
            {
                doThreadWork = true;
                stopwatch.Start();
                while (doThreadWork)
                {
                    // One batch of 100 log-of-power computations runs before each time check, so
                    // the busy phase can run past load by up to one batch.
                    for (Int16 i = 0; i < 100; i++)
                    {                        
                        matrix[0, i] = Math.Log(Math.Pow((i + 879 + 1), 8));
                    }
                    
                    tick_total = stopwatch.ElapsedTicks;

                    // Elapsed ms is ticks divided by ticks per ms, both integer; e.g. at
                    // 10,000,000 Hz, 905,000 ticks is 90 ms, so load 90 ends the busy phase.
                    if ((int)(tick_total / (TimerFrequency / 1000)) >= (int)load)
                    {
                        doThreadWork = false;                        
                        stopwatch.Reset();
                    }
                } // end of while loop that sees if the stopwatch has expired
               
                // An idle phase runs only when load is below load_sequence_duration; at load 150
                // the thread only yields with Sleep(0) before the next busy phase.
                if (load_sequence_duration - (int)load > 0)
                {
                    doThreadWork = true;
                    stopwatch.Start();
                    while (doThreadWork)
                    {
                        // Sleeps in 10 ms steps, so the idle phase can last up to one step plus
                        // scheduling delay longer than asked.
                        Thread.Sleep(10);                        
                        tick_total = stopwatch.ElapsedTicks;
                        
                        // For load 60 the idle phase ends once 90 ms have passed.
                        if ((int)(tick_total / (TimerFrequency / 1000)) >= load_sequence_duration - (int)load)
                        {
                            doThreadWork = false;
                            stopwatch.Reset();                            
                        }
                    }
                }
                else
                {
                    Thread.Sleep(0);
                }
            }
        } // end of doWork
        
        #endregion ON_OFF_THREAD_METHOD_TO_LOAD_CPU

        // Continually checks to see if the text box has changed and adjusts the number of graphics boxes to the new amount
        private void number_of_GPU_boxes(object sender, TextChangedEventArgs e)
        {
            //Remove the former number of drawing surfaces
            if (GPU_boxes.Text == "." || GPU_boxes.Text == "")
            {
                // An empty box or a lone dot means no surfaces, and the text is cleared so the dot
                // is removed.
                nbr_of_boxes = 0;
                GPU_boxes.Text = "";
                
            }
            else
            {
                // Text that is not a whole number in 0..65535, such as "1.", gives 0. A value
                // above 9 is treated as 0, so the box count stays within 0..9.
                UInt16.TryParse(GPU_boxes.Text, out nbr_of_boxes);

                if (nbr_of_boxes > 9)
                {
                    nbr_of_boxes = 0;
                }
            }
                        
            // Same removal walk as the slider handler: from index ds_counter down to 0, ending
            // with the counter at 0.
            while (ds_counter > 0)
            {
                LayoutRoot.Children.Remove(ds_pointer[ds_counter--]);       
                if (ds_counter == 0)
                {
                    LayoutRoot.Children.Remove(ds_pointer[ds_counter]);
                }
            }

            // Add the new drawing surfaces
            rowshift = 0;
            // Adds nbr_of_boxes surfaces of 420 by 421, each 150 pixels lower than the last,
            // counting nbr_of_boxes down to 0.
            while (nbr_of_boxes > 0)
            {
                draw_sf = new DrawingSurface();

                draw_sf.Opacity = .70;
                draw_sf.Height = 421;
                draw_sf.Width = 420;
                // Z-index uses the count still left to add, so earlier surfaces sit above later
                // ones: for 3 boxes the values are -12, -13 and -14.
                Canvas.SetZIndex(draw_sf, -15 + nbr_of_boxes);
                // Box k (from 0) gets top margin 150k − 330 and bottom 115 − 150k, e.g. -330/115
                // for the first and -180/-35 for the second.
                draw_sf.Margin = new Thickness(0, -(330 - rowshift), 95, 115 - rowshift);
                Grid.SetRow(draw_sf, 1);
                Grid.SetRowSpan(draw_sf, 1);            //required
                Grid.SetColumn(draw_sf, 0);
                Grid.SetColumnSpan(draw_sf, 1);         // required
                draw_sf.Visibility = Visibility.Visible;
                draw_sf.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                draw_sf.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                LayoutRoot.Children.Add(draw_sf);
                
                m_d3dInt = new Direct3DInterop();
                m_d3dInt.WindowBounds = new Windows.Foundation.Size((float)draw_sf.Width, (float)draw_sf.Height);
                // At scale factor 150 the 420 by 421 surface renders at 630 by 632, since 631.5
                // rounds half up.
                m_d3dInt.NativeResolution = new Windows.Foundation.Size((float)(Math.Floor(draw_sf.Width * Application.Current.Host.Content.ScaleFactor / 100.0 + 0.5)), (float)(Math.Floor(draw_sf.Height * Application.Current.Host.Content.ScaleFactor / 100.0 + 0.5)));
                m_d3dInt.RenderResolution = m_d3dInt.NativeResolution;
                draw_sf.SetContentProvider(m_d3dInt.CreateContentProvider());
                // Stored so the next text change can remove it.
                ds_pointer[ds_counter++] = draw_sf;                                               

                nbr_of_boxes--;
                rowshift += 150;
            }            
        }       
    } // end of class MainPage
} // end of namespace ThermalStressApp
