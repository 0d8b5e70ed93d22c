/*
 * Phone settings page that binds its content panel to a fresh notification settings model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using SenseTestApplication.Model;

namespace SenseTestApplication.UserControl
{
    public partial class AppNotificationsSetting : PhoneApplicationPage
    {
        public AppNotificationsSetting()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns contentPanel from the XAML.
            contentPanel.DataContext = new NotificationSettingsModel();
        }
    }
}
