using System.Windows;
using Microsoft.Phone.Controls;

namespace SenseTestApplication
{
    public partial class App : Application
    {
        /// <summary>
        /// The frame opens the manifest's default page, MainPage.xaml. The controls navigate
        /// through it as App.Current.RootVisual.
        /// </summary>
        public App()
        {
            InitializeComponent();
            RootVisual = new PhoneApplicationFrame();
        }
    }
}
