/*
 * A map pin control that shows its Address as a label once it has loaded. When the pin is
 * double-tapped, it opens the places feedback page and passes its Description as an escaped query
 * parameter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace SenseTestApplication.UserControl
{
    public partial class PushPin : System.Windows.Controls.UserControl
    {
		private string _description;
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

        private string _address;
        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public PushPin()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(PushPin_Loaded);
        }

		/// <summary>
		/// Address must be set before the control loads, because later changes do not update the
		/// label.
		/// </summary>
		void PushPin_Loaded(object sender, RoutedEventArgs e)
        {
            Lbltext.Text = Address;
        }

		/// <summary>
		/// Uri.EscapeDataString throws on null, so Description must be set before the pin can be
		/// double-tapped.
		/// </summary>
		private void PushPinDoubleTap(object sender, GestureEventArgs e)
		{
			((PhoneApplicationFrame)App.Current.RootVisual).Navigate(new Uri("/UserControl/PlacesTracksFeedback.xaml?Description=" + Uri.EscapeDataString(_description) , UriKind.Relative));
		}
	
    }
}
