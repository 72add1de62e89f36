// Stand-in for SecureStorage of Xamarin.Essentials, whose netstandard build throws: the phone's keychain,
// kept in memory. It belongs to the phone, so it outlives a restart of the app.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly Dictionary<string, string> store = new Dictionary<string, string>();

        public static Task<string> GetAsync(string key) => Task.FromResult(store.TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            store[key] = value;
            return Task.CompletedTask;
        }

        public static void RemoveAll() => store.Clear();
    }
}
