// Stand-in for the Acr.UserDialogs plug-in (not served by NuGet): keeps the loading text that is shown.
namespace Acr.UserDialogs
{
    public enum MaskType { Black, Clear, Gradient, None }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        /// <summary>
        /// The loading text on the screen, null when none is shown.
        /// </summary>
        public string LoadingText { get; private set; }

        public void ShowLoading(string title = null, MaskType? maskType = null) => LoadingText = title;

        public void HideLoading() => LoadingText = null;
    }
}
