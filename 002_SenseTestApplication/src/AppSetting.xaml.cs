/*
 * Page that switches motion-data recording on and off: the constructor shows the current state
 * from the shared SenseTestAppSettings instance, and a tap asks for confirmation, flips the flag
 * and updates the label.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO.IsolatedStorage; //header added for IsolatedStorageFile 

namespace SenseTestApplication
{
    public partial class AppSetting : PhoneApplicationPage
    {
        public AppSetting()
        {
          InitializeComponent();
           // Only the recording state is written here; when recording is off, the label keeps the
           // text it got from the page markup.
           if( (SenseTestAppSettings.GetInstance().GetAppRecordData()))
           {
               txtAppData.Text = "App is recording motion data"; 
           }

        }

        private void AppData_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (SenseTestAppSettings.GetInstance().GetAppRecordData())
            {

                MessageBoxResult stopAppData = MessageBox.Show("app will stop recording motion data and clear previous data", "Clear Motion Data",
                MessageBoxButton.OKCancel);
                // Cancel leaves the flag, the label and the stored activation date untouched.
                if (stopAppData == MessageBoxResult.OK)
                {
                    SenseTestAppSettings.GetInstance().SetAppRecordData(false);
                    txtAppData.Text = "App is not recoding motion data ";
                    // Date drops the time of day, so the stored activation date is today's
                    // midnight in ticks; it is set before CreateStepActivityFiles is called.
                    SenseTestAppSettings.GetInstance().SetActivationDate(DateTime.Now.Date.Ticks);
                    SenseTestAppSettings.GetInstance().CreateStepActivityFiles();  

                }
            }
            else
            {
                MessageBoxResult startAppData = MessageBox.Show("app will start recording motion data", "Record Motion Data",
                MessageBoxButton.OKCancel);
                if (startAppData == MessageBoxResult.OK)
                {
                    SenseTestAppSettings.GetInstance().SetAppRecordData(true);
                    txtAppData.Text = "App is recording motion data";
                }
            }
        }
    }
}
