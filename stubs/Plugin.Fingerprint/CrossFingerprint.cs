// Stand-in for the Plugin.Fingerprint plug-in (not served by NuGet). The sensor is a device: the prompt
// waits until the person at the phone touches the sensor or cancels.
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }
    }
}

namespace Plugin.Fingerprint
{
    public class CrossFingerprint
    {
        private TaskCompletionSource<FingerprintAuthenticationResult> answer;

        public static CrossFingerprint Current { get; } = new CrossFingerprint();

        /// <summary>
        /// The prompt on the screen, null when none is shown.
        /// </summary>
        public AuthenticationRequestConfiguration Prompt { get; private set; }

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config)
        {
            Prompt = config;
            answer = new TaskCompletionSource<FingerprintAuthenticationResult>();
            return answer.Task;
        }

        /// <summary>
        /// The person at the phone touched the sensor, or cancelled.
        /// </summary>
        public void Answer(bool touched)
        {
            Prompt = null;
            answer.SetResult(new FingerprintAuthenticationResult { Authenticated = touched });
        }
    }
}
