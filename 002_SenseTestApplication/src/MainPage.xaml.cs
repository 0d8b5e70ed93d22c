/*
 * Main page of the app that starts and stops the step and activity view models as the page and its
 * pivot tabs gain or lose focus. On the first launch, Init records the activation date, creates
 * the data files and stores a default notification setting for each trigger. Once the page has
 * loaded, those settings decide which background notifications are registered, and a secondary
 * tile is pinned if none exists. Navigation that carries a ToastLaunch or SecondaryLaunch query
 * value goes to the trigger feedback page instead of resuming the sensors. The upload and email
 * buttons save both data files before offering to open the compression page.
 */
using System;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls;   // TextBlock
using Microsoft.Phone.Controls; // Pivot
using Microsoft.Phone.Info; // DeviceStatus
using Microsoft.Phone.Tasks; // ConnectionSettingsTask
using Microsoft.Phone.Net.NetworkInformation; // NetworkInterface
using System.Device.Location; // GeoCoordinate, GeoPositionAccuracy
using System.Windows.Resources; // StreamResourceInfo
using System.Xml.Linq; // XDocument, XElement
using Windows.Phone.Speech.Synthesis;  // SpeechSynthesizer
using Windows.Devices.Sensors; // Orientationsensor
using Microsoft.Phone.Shell;
using SenseTestApplication.Model;
using SenseTestApplication.UserControl;
using SenseTestApplication.Utils;
using Microsoft.Phone;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;

namespace SenseTestApplication
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Query fragment added to the secondary tile's URI. It makes a tile launch arrive as
        /// SecondaryLaunch in OnNavigatedTo, and it lets CreateSecondaryTile find an already pinned
        /// tile by substring match.
        /// </summary>
        static readonly string SecondaryTileId = "SecondaryLaunch=Triggernotgenerated";
        /// <summary>
        /// Both view models come from GetInstance, so this page shares them with any other code
        /// that calls it.
        /// </summary>
        private StepViewModel _stepViewModel = StepViewModel.GetInstance();
        private ActivityViewModel _activityViewModel = ActivityViewModel.GetInstance();
        // Constructor
        public MainPage()
        {
            InitializeComponent();
            // Init runs before Loaded is hooked, so the first-launch notification defaults are
            // stored before MainPage_Loaded reads them.
            Init();
            this.Loaded += MainPage_Loaded; 
        }

        private void PageLoaded(object sender, RoutedEventArgs e)
        {
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            string queryString = "";
            // The || short-circuits, so SecondaryLaunch is only looked up when ToastLaunch is
            // absent. The value found becomes TriggerName; for example, the tile URI
            // "/MainPage.xaml?SecondaryLaunch=Triggernotgenerated" gives
            // TriggerName=Triggernotgenerated.
            if (NavigationContext.QueryString.TryGetValue("ToastLaunch", out queryString) || NavigationContext.QueryString.TryGetValue("SecondaryLaunch", out queryString))
            {
                NavigationService.Navigate(new Uri("/UserControl/AppTriggerFeedback.xaml?TriggerName=" + queryString, UriKind.Relative));
            }
            else
            {
                // A normal navigation resumes sensing. OnForeGround is async void, so this call
                // returns before the pipeline is active.
                OnForeGround();
            }
        }

        /// <summary>
        /// Sends activity to the background first. It then deactivates the step sensor pipeline and
        /// awaits that before the step model's own OnBackGround runs. Because the method is async
        /// void, navigation does not wait for it to finish.
        /// </summary>
        protected async override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            //save the state
            if (null != _activityViewModel)
            {
                _activityViewModel.OnBackGround();
            }
            if (null != _stepViewModel )
            {
                await _stepViewModel.DeactivateSensorPipeline();
                _stepViewModel.OnBackGround();
            }
        }
        private void Init()
        {
            DisplayVersion();

            // This block runs once, because FirstLaunchConsumed is stored after the files are
            // created and later launches skip the block.
            if (!SenseTestAppSettings.GetInstance().IsFirstLaunchConsumed())
            {
                // Stores only the date part, as ticks, so the activation time is midnight of the
                // launch day.
                SenseTestAppSettings.GetInstance().SetActivationDate(DateTime.Now.Date.Ticks);
                SenseTestAppSettings.GetInstance().CreateStepActivityFiles();
                SenseTestAppSettings.GetInstance().FirstLaunchConsumed();
                SenseTestAppSettings.GetInstance().SetAppRecordData(true);

                // Every trigger gets a stored value, keyed by the enum member's name through
                // triggertype + "". The pedometer update and the four activity triggers default to
                // on; all other triggers default to off.
                foreach (BackgroundTaskUtils.SenseTrigger triggertype in Enum.GetValues(
      typeof(BackgroundTaskUtils.SenseTrigger)))
                {
                    if ( triggertype == BackgroundTaskUtils.SenseTrigger.PedometerUpdate || triggertype == BackgroundTaskUtils.SenseTrigger.WalkingActivity
                        || triggertype == BackgroundTaskUtils.SenseTrigger.BikingActivity || triggertype ==  BackgroundTaskUtils.SenseTrigger.InVehicleActivity
                        || triggertype == BackgroundTaskUtils.SenseTrigger.OtherActivity)
                    {
                        SenseTestAppSettings.GetInstance().SetAppNotificationSettingData(triggertype + "", true);
                    }
                    else
                    {
                        SenseTestAppSettings.GetInstance().SetAppNotificationSettingData(triggertype + "", false);
                    }
                }
            }
        }

        async void OnForeGround()
        {
            //Resume state
            if (null != _stepViewModel)
            {
                // The pipeline is activated before the step model's OnForeGround, and steps resume
                // before activity.
                await _stepViewModel.ActivateSensorPipeline();
                await _stepViewModel.OnForeGround();
            }

            if (null != _activityViewModel)
            {
                await _activityViewModel.OnForeGround();
            }
        }
        
        //Displays the App Version
        private void DisplayVersion()
        {
            string xap_version = "(not available)";

            // Reads the package manifest and takes the Version attribute of the first App element.
            // The text stays "(not available)" if the reader does not stop on a start element.
            XDocument xdoc = XDocument.Load("WMAppManifest.xml");
            if (xdoc != null)
            {
                var reader = xdoc.CreateReader();
                reader.ReadToDescendant("App");
                if (reader.IsStartElement())
                {
                    xap_version = reader.GetAttribute("Version");
                }
            }

            // Display the version in the TextBlock.
            tbVersion.Text = xap_version;
        }

        private void AppBarUpload_Click(object sender, EventArgs e)
        {
            compressDialog("Upload");
        }


        /// <summary>
        /// Index 0 shows activity and pauses steps. Indexes 1 and 2 pause both view models and
        /// start the place or route control. Index 3 pauses activity and resumes steps. Any other
        /// index changes nothing.
        /// </summary>
        private async void PivotSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ContentPivot.SelectedIndex == 0)
            {
                
                if (null != _activityViewModel)
                {
                    await _activityViewModel.OnForeGround();
                }
                if (null != _stepViewModel)
                {
                    _stepViewModel.OnBackGround();
                }
            }
            else if (ContentPivot.SelectedIndex == 1 || ContentPivot.SelectedIndex == 2)
            {
                if (null != _activityViewModel)
                {
                    _activityViewModel.OnBackGround();
                }
                if (null != _stepViewModel)
                {
                    _stepViewModel.OnBackGround();
                }
                if (ContentPivot.SelectedIndex == 1)
                {
                    //Background Task is not using going with background
                    place.onForeground();
                }
                if(ContentPivot.SelectedIndex == 2)
                {
                    //Background Task is not using going with background
                    route.onForeground();

                }

            }
            if (ContentPivot.SelectedIndex == 3)
            {
                if (null != _activityViewModel)
                {
                    _activityViewModel.OnBackGround();
                }
                if(null != _stepViewModel)
                    await _stepViewModel.OnForeGround();
            }

        }

        //Click event for the Setting icon ( Raw Data logging or generating trigger through simulator)
        private void Settings_click(object sender, EventArgs e)
        {
            String page = "/AppSetting.xaml";

            NavigationService.Navigate(new Uri(page, UriKind.Relative));
        }

        private async void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Registers the default background tasks and awaits them first. Then it registers, one
            // at a time and in enum order, each trigger whose stored setting is true.
            await BackgroundTaskUtils.RegisterDefaultBackgroundTasks();
            {
                foreach (BackgroundTaskUtils.SenseTrigger triggertype in Enum.GetValues(typeof(BackgroundTaskUtils.SenseTrigger)))
                {
                    if (SenseTestAppSettings.GetInstance().GetAppNotificationSettingData(triggertype + ""))
                    {
                        await BackgroundTaskUtils.RegisterNotification(triggertype);
                    }
                }
            }
            // Runs only after every registration above has completed.
            CreateSecondaryTile();
        }
        //Click event for the Notification icon in Application Bar
        private void NotificationSettings_click(object sender, EventArgs e)
        {
            String page = "/UserControl/AppNotificationsSetting.xaml";

            NavigationService.Navigate(new Uri(page, UriKind.Relative));
        }

        private void CreateSecondaryTile()
        {

            // A tile counts as present if any active tile's navigation URI contains
            // SecondaryTileId. The message and the new tile appear only when no such tile exists.
            if ((ShellTile.ActiveTiles.FirstOrDefault(tile => tile.NavigationUri.ToString().Contains(SecondaryTileId))) == null)
            {
                MessageBox.Show("This is first time launching the app, so secondary tile will be created and app needs to restart again.");
                // The tile URI carries SecondaryTileId as its query, so tapping the tile reaches
                // OnNavigatedTo with SecondaryLaunch set.
                ShellTile.Create(new Uri("/MainPage.xaml?" + SecondaryTileId, UriKind.Relative), GetSecondaryTileData());
            }
        }

        private StandardTileData GetSecondaryTileData()
        {
            return new StandardTileData
            {
                Title = "SensorCoreTestApp",
                BackgroundImage = new Uri("/Assets/ApplicationIcon.png", UriKind.Relative),
                BackTitle = "Feedback",
                BackBackgroundImage = new Uri("",UriKind.Relative),
                BackContent = "Give feedback for not generating trigger",
            };
        }

        private void EmailSend_click(object sender, EventArgs e)
        {
            compressDialog("Email");
        }

        /// <summary>
        /// source ("Upload" or "Email") is passed on in the compression page's query. Both data
        /// files are written and awaited before the prompt, so the compression works on current
        /// data. Choosing Cancel leaves the user on this page.
        /// </summary>
        private async void compressDialog(string source)
        {
            await _activityViewModel.UpdateActivityDataFile();
            await _stepViewModel.UpdateStepDataFile();

            var result = MessageBox.Show("Do you want to compress and upload collected data?", "", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                string page = "/CompressData.xaml?Source=" + source;
                NavigationService.Navigate(new Uri(page, UriKind.Relative));
            }
        }
    }
}
