// Stand-in for Unity Gaming Services (Core, Authentication, Remote Config) (service stand-in): initialising and anonymous sign-in complete locally; Remote Config holds the values that MIBEZA_REMOTE_CONFIG sets ("key=value;key=value"), the defaults otherwise.
using System;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static Task InitializeAsync()
        {
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Authentication
{
    public interface IAuthenticationService
    {
        bool IsSignedIn { get; }
        Task SignInAnonymouslyAsync();
    }

    public static class AuthenticationService
    {
        public static IAuthenticationService Instance { get; } = new LocalAuthentication();

        sealed class LocalAuthentication : IAuthenticationService
        {
            public bool IsSignedIn => PlayerId != null;
            public string PlayerId { get; private set; }

            /// <summary>
            /// No check that InitializeAsync ran first, unlike Unity's service, which throws when
            /// the services were not initialised.
            /// </summary>
            public Task SignInAnonymouslyAsync()
            {
                PlayerId = PlayerId ?? Guid.NewGuid().ToString("N");
                return Task.CompletedTask;
            }
        }
    }
}

namespace Unity.Services.RemoteConfig
{
    public enum ConfigOrigin
    {
        Default,
        Cached,
        Remote
    }

    public struct ConfigResponse
    {
        public ConfigOrigin requestOrigin;
    }

    public class RuntimeConfig
    {
        public int GetInt(string key, int defaultValue = 0)
        {
            return int.TryParse(Value(key), out int value) ? value : defaultValue;
        }

        public string GetJson(string key, string defaultValue = "{}")
        {
            return Value(key) ?? defaultValue;
        }

        // The value that MIBEZA_REMOTE_CONFIG gives the key, or null.
        static string Value(string key)
        {
            return UnityEngine.EngineLoop.Setting("MIBEZA_REMOTE_CONFIG", key);
        }
    }

    public class RemoteConfigService
    {
        public static RemoteConfigService Instance { get; } = new RemoteConfigService();

        public event Action<ConfigResponse> FetchCompleted;

        public RuntimeConfig appConfig { get; } = new RuntimeConfig();

        public void FetchConfigs<TUser, TApp>(TUser userAttributes, TApp appAttributes)
        {
            // The event fires at once, on the caller's thread, always with Default origin; the
            // real service raises it after a network fetch.
            FetchCompleted?.Invoke(new ConfigResponse { requestOrigin = ConfigOrigin.Default });
        }

        public Task<RuntimeConfig> FetchConfigsAsync<TUser, TApp>(TUser userAttributes, TApp appAttributes)
        {
            FetchConfigs(userAttributes, appAttributes);
            return Task.FromResult(appConfig);
        }
    }
}
