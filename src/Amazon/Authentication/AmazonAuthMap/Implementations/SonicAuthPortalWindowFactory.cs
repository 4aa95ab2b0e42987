using System;
using System.Threading.Tasks;
using System.Windows;

using Amazon.Auth.Map;
using Amazon.Fuel.Common;
using Amazon.Fuel.Common.Contracts;

using Sonic.Amazon.Authentication.AmazonAuthMap.Implementations.AuthPortal;

namespace Sonic.Amazon.Authentication.AmazonAuthMap.Implementations
{
    public class SonicAuthPortalWindowFactory : IAuthPortalWindow
    {
        private readonly IAuthPortalUrl _authPortalUrl;
        private readonly IFraudMetadata _fraudMetadata;
        private readonly INetworkDetector _networkDetector;
        private readonly CefSharp.IRequestHandler _authPortalBrowserRequestHandler;
        private readonly IDomainProvider _domainProvider;
        private readonly IMetricsPlugin _metrics;

        public SonicAuthPortalWindowFactory(IAuthPortalUrl authPortalUrl, IDomainProvider domainProvider, IFraudMetadata fraudMetadata,
            INetworkDetector networkDetector, CefSharp.IRequestHandler authPortalBrowserRequestHandler, IMetricsPlugin metrics)
        {
            _authPortalUrl = authPortalUrl;
            _fraudMetadata = fraudMetadata;
            _networkDetector = networkDetector;
            _authPortalBrowserRequestHandler = authPortalBrowserRequestHandler;
            _domainProvider = domainProvider;
            _metrics = metrics;
        }

        /// <summary>
        /// The returned task completes only after the window closes. If the window throws, the task
        /// faults with that exception.
        /// </summary>
        public Task<string> ShowAuthPortal()
        {
            var uiDispatcher = Application.Current.Dispatcher;
            var tcs = new TaskCompletionSource<string>();
            // An async lambda assigned to Action is fire-and-forget, so its exceptions reach the
            // caller only through the task.
            Action ShowWindowAction = async () =>
            {
                try
                {
                    using (var authPortalWindow = new SonicAuthPortalWindow(_authPortalUrl, _domainProvider, _fraudMetadata,
                                                    _networkDetector, _authPortalBrowserRequestHandler, _metrics))
                    {
                        // Setting the MainWindow of Application to AuthPortal Window, so that the application can still be dragged around,
                        // provided the native window does not fall back to the background.
                        Application.Current.MainWindow = authPortalWindow;

                        // Bring the Auth Window into focus once it is loaded, then
                        // remove the topmost property in case the user switches to other windows
                        authPortalWindow.Loaded += delegate { authPortalWindow.Topmost = true; authPortalWindow.Focus(); authPortalWindow.Topmost = false; };
                   
                        // Disposal waits until this await finishes, so the window stays alive for the
                        // whole sign-in.
                        var authToken = await authPortalWindow.ShowAuthPortal();
                        tcs.SetResult(authToken);
                    }
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            };

            // The window must be created on the UI thread; off that thread the work is queued and
            // this method returns at once.
            if (uiDispatcher.CheckAccess())
                ShowWindowAction();
            else
                uiDispatcher.BeginInvoke(ShowWindowAction);

            return tcs.Task;
        }
    }
}
