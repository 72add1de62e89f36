// Stand-in for the Rg.Plugins.Popup plug-in (not served by NuGet): the popup page, the settings of its
// scale animation and a navigation over the stack of shown popups. Nothing is drawn or animated.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation
    {
        public Enums.MoveAnimationOptions PositionIn { get; set; }
        public Enums.MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public Animations.ScaleAnimation Animation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        /// <summary>
        /// The shown popups, the top one last.
        /// </summary>
        public static List<Pages.PopupPage> PopupStack { get; } = new List<Pages.PopupPage>();

        public static Task PushAsync(Pages.PopupPage page, bool animate = true)
        {
            PopupStack.Add(page);
            return Task.CompletedTask;
        }

        public static Task PopAsync(bool animate = true)
        {
            PopupStack.RemoveAt(PopupStack.Count - 1);
            return Task.CompletedTask;
        }
    }
}
