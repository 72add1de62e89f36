/*
 * Starts the app: loads its XAML, then shows a new MainPage.
 */
using Xamarin.Forms;

namespace ContractorRewards
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new MainPage();
        }
    }
}
