// Stand-in for the Amazon.Auth.Map sign-in library (plain stand-in of a sign-in service): the
// contracts src/ implements and calls, and an in-process token service. No request leaves the machine.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Amazon.Auth.Map.Services.Panda;

namespace Amazon.Auth.Map
{
    public class AmazonAccessToken
    {
        // Renewed a minute before the service's own expiry.
        private const int RenewEarlySeconds = 60;

        public AmazonAccessToken(string value, int expiresInSeconds = 3600)
        {
            Value = value;
            Expiration = DateTimeOffset.Now.AddSeconds(expiresInSeconds - RenewEarlySeconds);
        }

        public string Value { get; }
        public bool HasValue => !string.IsNullOrEmpty(Value);
        public DateTimeOffset Expiration { get; }
        public bool IsExpired => Expiration <= DateTimeOffset.Now;
    }

    public interface ILocalization
    {
        string Region { get; }
        string Culture { get; }
    }

    public interface IAuthPortalUrl
    {
        string BaseUrl { get; }
        string FullUrl { get; }
        IDictionary<string, string> Params { get; }
    }

    public interface IAppInfo
    {
        string Name { get; }
        string Version { get; }
        string DeviceTypeId { get; }
        string DeviceSerialId { get; }
        string DeviceName { get; }
        bool RegisterDeviceNameWithPanda { get; }
        string LocalStoragePath { get; }
        string HttpUserAgentName { get; }
    }

    public interface ILogger
    {
        void WriteLog(string log, Exception ex = null);
        void WritePmetMetric(string counterName, long counterValue);
    }

    public interface IAuthPortalWindow
    {
        Task<string> ShowAuthPortal();
    }

    public class ShowAuthPortalEventArgs : EventArgs
    {
    }

    public class NetworkAvailabilityEventArgs : EventArgs
    {
        public NetworkAvailabilityEventArgs(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }

        public bool IsAvailable { get; }
    }

    public interface IDomainProvider
    {
        string GetDomain();
        string GetMarketplaceId();
    }

    public class DomainProvider : IDomainProvider
    {
        public string GetDomain() => "amazon.com";

        public string GetMarketplaceId() => "ATVPDKIKX0DER";
    }

    public interface IClientIdProvider
    {
        string GetClientId();
    }

    public class ClientIdProvider : IClientIdProvider
    {
        private readonly string _clientId;

        public ClientIdProvider(IAppInfo appInfo)
        {
            _clientId = new string((appInfo.DeviceSerialId + appInfo.DeviceTypeId).Where(char.IsLetterOrDigit).ToArray());
        }

        public string GetClientId() => _clientId;
    }

    public interface IFraudMetadata
    {
        WebsiteCookie GetCookie();
    }

    public class FraudMetadata : IFraudMetadata
    {
        private readonly IDomainProvider _domainProvider;
        private readonly IAppInfo _appInfo;

        public FraudMetadata(IDomainProvider domainProvider, IAppInfo appInfo)
        {
            _domainProvider = domainProvider;
            _appInfo = appInfo;
        }

        public WebsiteCookie GetCookie()
        {
            return new WebsiteCookie
            {
                Name = "device-metadata",
                Value = "serial:" + _appInfo.DeviceSerialId,
                Domain = "." + _domainProvider.GetDomain(),
                Path = "/",
                Secure = true,
                Expires = DateTime.Now.AddYears(1)
            };
        }
    }

    public interface INetworkDetector
    {
        bool IsAvailable { get; }
        Task<bool> CheckAvailabilityAsync(bool forceCheck = false);
        void Subscribe(Action<NetworkAvailabilityEventArgs> onChanged);
    }

    public class NetworkDetector : INetworkDetector
    {
        public bool IsAvailable => NetworkInterface.GetIsNetworkAvailable();

        public Task<bool> CheckAvailabilityAsync(bool forceCheck = false) => Task.FromResult(IsAvailable);

        public void Subscribe(Action<NetworkAvailabilityEventArgs> onChanged)
        {
            NetworkChange.NetworkAvailabilityChanged += (sender, e) => onChanged(new NetworkAvailabilityEventArgs(e.IsAvailable));
        }
    }

    public interface IEnvironment
    {
    }

    public class Environment : IEnvironment
    {
    }

    public interface INetworkChangeEventSource
    {
    }

    public class NetworkChangeEventSource : INetworkChangeEventSource
    {
    }

    public interface IAccessTokenProvider
    {
    }

    public interface IInvalidRefreshTokenHandler
    {
    }

    public interface ITokenProvider
    {
        string GetRefreshToken();

        /// <summary>
        /// Null forgets the stored refresh token.
        /// </summary>
        void SetRefreshToken(string refreshToken);
    }
}

namespace Amazon.Auth.Map.Services
{
    public interface IAuthService
    {
        IObservable<ShowAuthPortalEventArgs> ShowingAuthPortal { get; }
        Task<AmazonAccessToken> GetAccessTokenAsync();
        Task<AmazonAccessToken> RenewAccessTokenAsync();
        Task<bool> SignOutAsync();
    }

    public class AuthService : IAuthService
    {
        private readonly IAuthPortalWindow _authPortalWindow;
        private readonly IPandaService _pandaService;
        private readonly ITokenProvider _tokenProvider;
        private readonly IClientIdProvider _clientIdProvider;
        private readonly ILogger _logger;
        private readonly Subject<ShowAuthPortalEventArgs> _showingAuthPortal = new Subject<ShowAuthPortalEventArgs>();
        private AmazonAccessToken _accessToken;

        public AuthService(IAuthPortalWindow authPortalWindow, IPandaService pandaService, ITokenProvider tokenProvider,
            IClientIdProvider clientIdProvider, ILogger logger)
        {
            _authPortalWindow = authPortalWindow;
            _pandaService = pandaService;
            _tokenProvider = tokenProvider;
            _clientIdProvider = clientIdProvider;
            _logger = logger;
        }

        public IObservable<ShowAuthPortalEventArgs> ShowingAuthPortal => _showingAuthPortal;

        public async Task<AmazonAccessToken> GetAccessTokenAsync()
        {
            var accessToken = _accessToken;
            if (accessToken != null && !accessToken.IsExpired)
            {
                return accessToken;
            }

            if (string.IsNullOrEmpty(_tokenProvider.GetRefreshToken()))
            {
                _logger.WriteLog("No stored sign-in; showing the auth portal");
                _showingAuthPortal.OnNext(new ShowAuthPortalEventArgs());
                // The portal's token is taken as the device's credential.
                _tokenProvider.SetRefreshToken(await _authPortalWindow.ShowAuthPortal());
                _logger.WriteLog("Signed in through the auth portal");
            }

            return await RenewAccessTokenAsync();
        }

        public async Task<AmazonAccessToken> RenewAccessTokenAsync()
        {
            try
            {
                var response = await _pandaService.GetScopedAccessTokenAsync(_tokenProvider.GetRefreshToken(), _clientIdProvider.GetClientId());
                _accessToken = new AmazonAccessToken(response.access_token, response.expires_in);
                _logger.WriteLog("Access token renewed");
                _logger.WritePmetMetric("AccessTokenRenewed", 1);
                return _accessToken;
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Access token renewal failed", ex);
                throw;
            }
        }

        public Task<bool> SignOutAsync()
        {
            _accessToken = null;
            _tokenProvider.SetRefreshToken(null);
            _logger.WriteLog("Signed out");
            return Task.FromResult(true);
        }
    }
}

namespace Amazon.Auth.Map.Services.Panda
{
    public interface IPandaSettings
    {
        string BaseUrl { get; }
        int PandaServiceMaxBackOffInSeconds { get; }
        double PandaServiceBackOffFactor { get; }
        int PandaServiceRetries { get; }
        int PandaNetworkTimeoutInSeconds { get; }
    }

    public class WebsiteCookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }
        public bool Secure { get; set; }
        public bool HttpOnly { get; set; }
        public DateTime Expires { get; set; }
    }

    public class PandaGetUserProfileResponse
    {
        public string user_id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string postal_code { get; set; }
        public string mobile_number { get; set; }
    }

    public class PandaRefreshAccessTokenResponse
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
    }

    public interface IPandaService
    {
        Task<PandaGetUserProfileResponse> GetUserProfileAsync(AmazonAccessToken accessToken);
        Task<PandaRefreshAccessTokenResponse> GetScopedAccessTokenAsync(string refreshToken, string clientId);
    }

    /// <summary>
    /// The token service, in process: accounts come from panda-accounts.txt beside the binaries, one a
    /// line, tab-separated: refresh token, user_id, name, email, postal_code, mobile_number.
    /// </summary>
    public class PandaService : IPandaService
    {
        private const int AccessTokenLifetimeInSeconds = 3600;
        private static readonly string AccountsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "panda-accounts.txt");
        private readonly ConcurrentDictionary<string, string[]> _accountsByAccessToken = new ConcurrentDictionary<string, string[]>();

        public Task<PandaRefreshAccessTokenResponse> GetScopedAccessTokenAsync(string refreshToken, string clientId)
        {
            return Task.Run(() =>
            {
                var account = File.ReadLines(AccountsPath).Select(line => line.Split('\t'))
                    .FirstOrDefault(fields => fields.Length == 6 && fields[0] == refreshToken);
                if (account == null)
                {
                    throw new InvalidOperationException("invalid_grant: unknown refresh token");
                }

                var accessToken = "Atza-" + Guid.NewGuid().ToString("N");
                _accountsByAccessToken[accessToken] = account;
                return new PandaRefreshAccessTokenResponse
                {
                    access_token = accessToken,
                    token_type = "bearer",
                    expires_in = AccessTokenLifetimeInSeconds
                };
            });
        }

        public Task<PandaGetUserProfileResponse> GetUserProfileAsync(AmazonAccessToken accessToken)
        {
            return Task.Run(() =>
            {
                if (accessToken?.Value == null || !_accountsByAccessToken.TryGetValue(accessToken.Value, out var account))
                {
                    throw new InvalidOperationException("invalid_token: unknown access token");
                }

                return new PandaGetUserProfileResponse
                {
                    user_id = account[1],
                    name = account[2],
                    email = account[3],
                    postal_code = account[4],
                    mobile_number = account[5]
                };
            });
        }
    }

    /// <summary>
    /// Hands each call on: nothing in process fails for a while and then passes, so there is nothing to
    /// retry.
    /// </summary>
    public class RetriablePandaService : IPandaService
    {
        private readonly PandaService _pandaService;

        public RetriablePandaService(PandaService pandaService)
        {
            _pandaService = pandaService;
        }

        public Task<PandaGetUserProfileResponse> GetUserProfileAsync(AmazonAccessToken accessToken) =>
            _pandaService.GetUserProfileAsync(accessToken);

        public Task<PandaRefreshAccessTokenResponse> GetScopedAccessTokenAsync(string refreshToken, string clientId) =>
            _pandaService.GetScopedAccessTokenAsync(refreshToken, clientId);
    }
}

namespace Amazon.Auth.Map.Windows
{
    /// <summary>
    /// The machine's identifiers, read from Linux's files; a missing file throws.
    /// </summary>
    public static class DeviceInfo
    {
        public static string HardwareUuid => File.ReadAllText("/sys/class/dmi/id/product_uuid").Trim();

        public static string MainDiskSerialNumber => null;

        public static string MachineGuid => File.ReadAllText("/etc/machine-id").Trim();
    }

    public class AuthPortalWindowsBrowserRequestHandler : CefSharp.IRequestHandler
    {
    }
}
