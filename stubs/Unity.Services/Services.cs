// Stand-in for Unity Gaming Services (Core, Authentication, Remote Config) (service stand-in): initialising and anonymous sign-in complete locally; Remote Config fetches nothing, so defaults are returned.
using System;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized,
        Initializing,
        Initialized
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync()
        {
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Authentication
{
    public interface IAuthenticationService
    {
        bool IsSignedIn { get; }
        string PlayerId { get; }
        Task SignInAnonymouslyAsync();
        void SignOut(bool clearCredentials = false);
    }

    public static class AuthenticationService
    {
        public static IAuthenticationService Instance { get; } = new LocalAuthentication();

        sealed class LocalAuthentication : IAuthenticationService
        {
            public bool IsSignedIn => PlayerId != null;
            public string PlayerId { get; private set; }

            public Task SignInAnonymouslyAsync()
            {
                PlayerId = PlayerId ?? Guid.NewGuid().ToString("N");
                return Task.CompletedTask;
            }

            public void SignOut(bool clearCredentials = false)
            {
                PlayerId = null;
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

    public enum ConfigRequestStatus
    {
        None,
        Failed,
        Success,
        Pending
    }

    public struct ConfigResponse
    {
        public ConfigOrigin requestOrigin;
        public ConfigRequestStatus status;
    }

    public class RuntimeConfig
    {
        public ConfigOrigin origin => ConfigOrigin.Default;

        public bool HasKey(string key)
        {
            return false;
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            return defaultValue;
        }

        public long GetLong(string key, long defaultValue = 0)
        {
            return defaultValue;
        }

        public float GetFloat(string key, float defaultValue = 0f)
        {
            return defaultValue;
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            return defaultValue;
        }

        public string GetString(string key, string defaultValue = "")
        {
            return defaultValue;
        }

        public string GetJson(string key, string defaultValue = "{}")
        {
            return defaultValue;
        }
    }

    public class RemoteConfigService
    {
        public static RemoteConfigService Instance { get; } = new RemoteConfigService();

        public event Action<ConfigResponse> FetchCompleted;

        public RuntimeConfig appConfig { get; } = new RuntimeConfig();

        public void FetchConfigs<TUser, TApp>(TUser userAttributes, TApp appAttributes)
        {
            FetchCompleted?.Invoke(new ConfigResponse { requestOrigin = ConfigOrigin.Default, status = ConfigRequestStatus.Failed });
        }

        public Task<RuntimeConfig> FetchConfigsAsync<TUser, TApp>(TUser userAttributes, TApp appAttributes)
        {
            FetchConfigs(userAttributes, appAttributes);
            return Task.FromResult(appConfig);
        }
    }
}
