// Stand-in for the launcher's Plugin.AmazonTokenManagement token store: the refresh token in the
// current user's registry (Mono keeps it under ~/.mono/registry).
using Amazon.Auth.Map;
using Microsoft.Win32;

namespace Plugin.AmazonTokenManagement
{
    public class RegisteryTokenProvider : ITokenProvider
    {
        private const string KeyPath = @"Software\Sonic\Authentication";
        private const string ValueName = "RefreshToken";

        public string GetRefreshToken()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key?.GetValue(ValueName) as string;
            }
        }

        public void SetRefreshToken(string refreshToken)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                if (refreshToken == null)
                {
                    key.DeleteValue(ValueName, false);
                }
                else
                {
                    key.SetValue(ValueName, refreshToken);
                }
            }
        }
    }

    public class RegistryAccessTokenProvider : IAccessTokenProvider
    {
    }

    public class InvalidRefreshTokenHandler : IInvalidRefreshTokenHandler
    {
    }
}
