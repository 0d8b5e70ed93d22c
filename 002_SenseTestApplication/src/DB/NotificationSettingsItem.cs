using SenseTestApplication.Model;

namespace SenseTestApplication.DB
{
    /// <summary>
    /// One trigger on the notifications page: its SenseTrigger name and whether it is on.
    /// </summary>
    public class NotificationSettingsItem : ModelBase
    {
        private bool _isChecked;

        public string Activity { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }
    }
}
