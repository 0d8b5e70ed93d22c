/*
 * Base class for models that report property changes to bindings; NotifyPropertyChanged raises the
 * event only when a handler is attached.
 */
using System.ComponentModel;

namespace SenseTestApplication.Model
{
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
