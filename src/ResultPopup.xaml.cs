/*
 * Shows a popup page with the given text. Tapping it removes the top popup from the Rg.Plugins
 * navigation stack, with animation.
 */
using System;

using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ContractorRewards
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ResultPopup(string labelText)
        {
            InitializeComponent();
            // Must come after InitializeComponent, which creates the ScannedResult label.
            ScannedResult.Text = labelText;
        }
        async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
        }
    }
}
