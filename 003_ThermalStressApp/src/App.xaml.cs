using System.Windows;
using Microsoft.Phone.Controls;

namespace ThermalStressApp
{
    public partial class App : Application
    {
        /// <summary>
        /// The frame opens the manifest's default page, MainPage.xaml.
        /// </summary>
        public App()
        {
            InitializeComponent();
            RootVisual = new PhoneApplicationFrame();
        }
    }
}
