/*
 * Turns a numeric error code into a SenseError and shows a matching message; for disabled location
 * or disabled motion data it offers to open the relevant settings page and awaits that launch when
 * the user picks OK.
 */
using Lumia.Sense;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace SenseTestApplication.Content
{
    class Error
    {
        static public async Task ShowErrorMessage(int errorCode)
        {
            MessageBoxResult messageBoxResult;
            // The cast never fails: any int becomes a SenseError value, and codes with no named
            // case below fall through to default.
            SenseError error = (SenseError)errorCode;
            switch (error)
            {
                case SenseError.LocationDisabled:
                    {
                        messageBoxResult = MessageBox.Show("Location has been disabled. Do you want to open location settings now?",
                          "Information", MessageBoxButton.OKCancel);

                        if (messageBoxResult == MessageBoxResult.OK)
                            await SenseHelper.LaunchLocationSettingsAsync();
                    }
                    break;
                case SenseError.SenseDisabled:
                    {
                        messageBoxResult = MessageBox.Show("Motion data has been disabled. Do you want to open Motion data settings now?", 
                            "Information", MessageBoxButton.OKCancel);

                        if (messageBoxResult == MessageBoxResult.OK)
                            await SenseHelper.LaunchSenseSettingsAsync();
                    }
                    break;
                // An outdated client gets a notice only; no settings launch is offered, and the
                // method ends without awaiting anything.
                case SenseError.OutdatedClient:
                    {
                        MessageBox.Show("This application has become outdated. Please update to the latest version.");
                    }
                    break;
                default:
                    MessageBox.Show("Other failure, not parsed for the application");
                    break;
            }
        }
    }
}
