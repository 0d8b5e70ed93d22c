/*
 * Builds a bindable list of notification toggles, one for each value of the SenseTrigger enum, and
 * seeds each toggle from the stored app settings. When an item raises PropertyChanged, the handler
 * finds the matching trigger by its name. It then saves the new checked state and registers or
 * unregisters that trigger's background notification.
 */
using SenseTestApplication.DB;
using SenseTestApplication.Utils;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SenseTestApplication.Model
{
    public class NotificationSettingsModel
    {
        public ObservableCollection<NotificationSettingsItem> Activities { get; set; }

        public NotificationSettingsModel()
        {
            Activities = new ObservableCollection<NotificationSettingsItem>();

            foreach (var trigger in Enum.GetValues(typeof(BackgroundTaskUtils.SenseTrigger)))
            {
                var setting = new NotificationSettingsItem()
                {
                    Activity = trigger.ToString(),
                    IsChecked = SenseTestAppSettings.GetInstance().GetAppNotificationSettingData(trigger.ToString())
                };
                Activities.Add(setting);

                // The handler is attached after IsChecked gets its stored value, so loading saved
                // settings does not re-save or re-register anything.
                setting.PropertyChanged += SettingsChanged;
            }
        }

        /// <summary>
        /// Runs for every property change on an item, whichever property changed, and matches the
        /// item to a trigger by comparing enum name strings.
        /// </summary>
        private async void SettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            var setting = sender as NotificationSettingsItem;

            foreach (BackgroundTaskUtils.SenseTrigger trigger in Enum.GetValues(typeof(BackgroundTaskUtils.SenseTrigger)))
            {
                if (setting.Activity.Equals(trigger.ToString()))
                {
                    SenseTestAppSettings.GetInstance().SetAppNotificationSettingData(trigger.ToString(), setting.IsChecked);

                    if (setting.IsChecked)
                    {
                        await BackgroundTaskUtils.RegisterNotification(trigger);
                    }
                    else                    
                    {
                        BackgroundTaskUtils.UnregisterNotification(trigger);
                    }

                    break;
                }
            }
        }
    }
}
