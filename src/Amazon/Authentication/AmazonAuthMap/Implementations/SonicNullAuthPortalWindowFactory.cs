/*
 * Provides an auth portal window that never shows anything; ShowAuthPortal returns null rather
 * than a task.
 */
using System.Threading.Tasks;

using Amazon.Auth.Map;


namespace Sonic.Amazon.Authentication.AmazonAuthMap.Implementations
{
    public class SonicNullAuthPortalWindowFactory : IAuthPortalWindow
    {
        Task<string> IAuthPortalWindow.ShowAuthPortal()
        {
            return null;
        }
    }
}
