/*
 * Hosts the sign-in web page in a WPF window and turns a successful sign-in into a token string.
 * ShowAuthPortal shows the window and checks the network; when online, LoadAuthPortal sets a
 * cookie and points the embedded browser at the portal URL. ShowAuthPortal then waits on a task
 * that completes the first time a navigated URL's query carries the token parameter.
 * OnFrameLoadStart filters each navigation: token URLs are caught, listed home pages are sent back
 * to the portal, sign-in endpoint URLs load under a timeout timer, and other web links open
 * outside. Navigation errors and timeouts show a network overlay whose Retry button re-checks
 * connectivity and reloads, while three Visibility properties raise PropertyChanged so the XAML
 * panels follow the loading, error and browser state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using Amazon.Auth.Map;
using Amazon.Auth.Map.Services.Panda;
using Amazon.Fuel.Common.Contracts;
using Amazon.Fuel.Common.Resources;
using Amazon.Fuel.Logging;
using CefSharp;
using SonicWebBrowserExtension;
using Timer = System.Timers.Timer;
using Application = System.Windows.Application;

namespace Sonic.Amazon.Authentication.AmazonAuthMap.Implementations.AuthPortal
{
    /// <summary>
    /// Interaction logic for SonicAuthPortalWindow.xaml
    /// </summary>
    public partial class SonicAuthPortalWindow : Window, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by the Visibility setters; the XAML bindings listen to it to swap the loading,
        /// error and browser panels.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        const string UserAgent = "PC";
        /// <summary>
        /// Cleared at every navigation start, set by a navigation error or a timeout, and read when
        /// a page finishes to choose the 1 or 0 availability metric.
        /// </summary>
        private bool _pageNavigationError;
        private readonly IAuthPortalUrl _authPortalUrl;
        private readonly IFraudMetadata _fraudMetadata;
        private readonly INetworkDetector _networkDetector;
        private readonly IMetricsPlugin _metrics;
        /// <summary>
        /// Sign-in endpoints, matched as a substring of the lowercased URL; navigations that match
        /// are allowed to load.
        /// </summary>
        private readonly List<string> _authEndPoints = new List<string>();
        /// <summary>
        /// Home pages, matched by exact equality with the lowercased URL; a hit is cancelled and
        /// replaced by the portal URL.
        /// </summary>
        private readonly List<string> _retailPages = new List<string>();
        /// <summary>
        /// Completed by the first token found; later TrySetResult calls are ignored, so
        /// ShowAuthPortal returns one token only.
        /// </summary>
        private readonly TaskCompletionSource<string> _authTokenReceived = new TaskCompletionSource<string>();
        /// <summary>
        /// First wait before a sign-in page load counts as timed out; with the doubling in
        /// OnTimeOut the waits run 10 s, 20 s, 40 s.
        /// </summary>
        private readonly TimeSpan _timeOut = TimeSpan.FromSeconds(10);
        /// <summary>
        /// One-shot timer started at each navigation start that is let through; its interval doubles
        /// on every timeout and is never reset.
        /// </summary>
        private Timer _timeOutTimer = new Timer();
        private readonly IDomainProvider _domainProvider;

        public SonicAuthPortalWindow(
            IAuthPortalUrl authPortalUrl,
            IDomainProvider domainProvider,
            IFraudMetadata fraudMetadata,
            INetworkDetector networkDetector,
            IRequestHandler authPortalBrowserRequestHandler,
            IMetricsPlugin metrics)
        {
            // WindowLoaded fills DpiValue, which AdjustZoomToDPI reads after each page load; until
            // then DpiValue is 0 and no zoom is applied.
            AddHandler(LoadedEvent, new RoutedEventHandler(WindowLoaded));

            InitializeComponent();
            _domainProvider = domainProvider;

            _authPortalUrl = authPortalUrl;
            _fraudMetadata = fraudMetadata;
            _networkDetector = networkDetector;
            // Connectivity changes call back into LoadAuthPortal or show the network overlay.
            _networkDetector.Subscribe(OnNetworkAvailabilityChanged);
            _metrics = metrics;            
            _authEndPoints.Add($"https://www.{_domainProvider.GetDomain()}/ap".ToLowerInvariant());
            _retailPages.Add($"https://www.{_domainProvider.GetDomain()}/".ToLowerInvariant());
            _retailPages.Add(@"https://www.amazon.com/");
            _timeOutTimer.Elapsed += OnTimeOut;
            _timeOutTimer.Interval = _timeOut.TotalMilliseconds;
            // One-shot: each Start yields at most one Elapsed, and OnFrameLoadEnd stops the timer
            // when a load finishes first.
            _timeOutTimer.AutoReset = false;

            Closed += OnAuthPortalWindowClosed;

            // Starts with the loading panel up and the error panel down, which keeps
            // BrowserVisibility Collapsed until the first page finishes.
            IsBackButtonVisible = Visibility.Collapsed;
            IsNetworkAvailable = Visibility.Collapsed;
            IsLoadingAvailable = Visibility.Visible;

            _authPortalView = new SonicAuthPortalView(metrics);
            _authPortalView.Browser.Navigating += OnFrameLoadStart;
            _authPortalView.Browser.Navigated += OnFrameLoadEnd;
            _authPortalView.Browser.NewWindow += Browser_NewWindow;
            _authPortalView.Browser.NavigateError += Browser_NavigateError;
            // Elapsed is marshalled onto the browser control's thread, which lets OnTimeOut touch
            // the browser and the bound properties.
            _timeOutTimer.SynchronizingObject = _authPortalView.Browser;
            _authPortalView.RetryButton.Click += OnRetryButton;
            _authContainer.Children.Add(_authPortalView);
        }


        /// <summary>
        /// Runs on the window's dispatcher, so it may be called from any thread. Close runs before
        /// Closed is detached, so if ShowAuthPortal has not yet removed OnAuthPortalWindowClosed,
        /// disposing shuts down the application.
        /// </summary>
        public void Dispose()
        {
            Dispatcher.Invoke(delegate
            {
                Close();
                Closed -= OnAuthPortalWindowClosed;
                _authPortalView.Browser.Navigating -= OnFrameLoadStart;
                _authPortalView.Browser.Navigated -= OnFrameLoadEnd;
                _authPortalView.Browser.NewWindow -= Browser_NewWindow;
            });
        }


        /// <summary>
        /// Effective screen DPI, 96 times the device transform scale; set once in WindowLoaded.
        /// </summary>
        public double DpiValue { get; set; }
        private Visibility _isBackButtonVisible;

        public Visibility IsBackButtonVisible
        {
            set
            {
                _isBackButtonVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBackButtonVisible)));
            }
            get => _isBackButtonVisible;
        }

        /// <summary>
        /// Raises all three names because BrowserVisibility is derived from the other two and has
        /// no setter of its own.
        /// </summary>
        private void OnNavigationPropertyChanges()
        {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsLoadingAvailable)));
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsNetworkAvailable)));
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(BrowserVisibility)));
            }
        }

        private Visibility _isNetworkAvailable;

        public Visibility IsNetworkAvailable
        {
            set
            {
                _isNetworkAvailable = value;
                OnNavigationPropertyChanges();
            }
            get => _isNetworkAvailable;
        }

        /// <summary>
        /// Visible only when neither overlay is Visible, and Hidden counts like Collapsed. Loading
        /// Collapsed with network Collapsed gives Visible; either one Visible gives Collapsed.
        /// </summary>
        public Visibility BrowserVisibility
        {
            get
            {
                if(_isNetworkAvailable != Visibility.Visible && _isLoadingAvailable != Visibility.Visible)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        private Visibility _isLoadingAvailable;

        public Visibility IsLoadingAvailable
        {
            set
            {
                _isLoadingAvailable = value;
                OnNavigationPropertyChanges();
            }
            get => _isLoadingAvailable;
        }

        /// <summary>
        /// Has no timeout of its own and waits until a token arrives. When offline, the error
        /// overlay stays up and loading waits for a network change or for Retry.
        /// </summary>
        public async Task<string> ShowAuthPortal()
        {
            Show();
            bool networkAvailable = await _networkDetector.CheckAvailabilityAsync();
            IsNetworkAvailable = networkAvailable ? Visibility.Collapsed : Visibility.Visible;
            if (networkAvailable)
            {
                LoadAuthPortal();
            }

            string authToken = await _authTokenReceived.Task;
            Hide();
            // Detached once the token is in, so later navigations are no longer filtered and
            // closing the window no longer shuts down the application.
            _authPortalView.Browser.Navigating -= OnFrameLoadStart;
            Closed -= OnAuthPortalWindowClosed;

            return authToken;
        }

        private SonicAuthPortalView _authPortalView;
        /// <summary>
        /// A 0 or 1 gate for LoadAuthPortal that only RetryAuthPortal resets to 0. After the first
        /// load, the back button and the network-change callback therefore do nothing.
        /// </summary>
        private int isLoaded = 0;

        #region Event Handlers

        /// <summary>
        /// Marks the load as failed so the next OnFrameLoadEnd reports 0, then shows the network
        /// overlay; the timeout timer is not stopped here.
        /// </summary>
        private void Browser_NavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            FuelLog.Error("Auth navigation error", new
            {
                statusCode = e.StatusCode,
                targetURL = e.Url,
            });
            _pageNavigationError = true;
            IsNetworkAvailable = Visibility.Visible;
        }

        /// <summary>
        /// Popups are cancelled and the active link's absolute href, if any, is loaded in this same
        /// browser instead.
        /// </summary>
        private void Browser_NewWindow(object sender, CancelEventArgs e)
        {
            var href = _authPortalView.Browser.Document?.ActiveElement?.GetAttribute("href");
            if (Uri.TryCreate(href, UriKind.Absolute, out var url))
            {
                _authPortalView.Browser.Navigate(url);
            }
            // Cancelled in every case, so no separate window ever opens, even when no href is
            // found.
            e.Cancel = true;
        }

        /// <summary>
        /// Zooms only above 100 DPI, by the square of the scale. At 144 DPI the scale is 1.5 and
        /// the zoom 225; at 120 DPI the scale is 1.25 and the zoom 156 after truncation; at 96 DPI
        /// nothing changes.
        /// </summary>
        private void AdjustZoomToDPI()
        {
            if (DpiValue > 100)
            {
                double scale = DpiValue / StandardDpiValue;
                int zoomValue = (int)(100 * scale * scale);
                dynamic webBrowser = _authPortalView.Browser.ActiveXInstance;
                webBrowser.ExecWB(63, 2, zoomValue, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Order matters here. A token URL is caught first even on an endpoint address, then home
        /// pages are checked, then allowed sign-in endpoints; anything else is cancelled.
        /// </summary>
        private void OnFrameLoadStart(object sender, WebBrowserNavigatingEventArgs e)
        {
            _pageNavigationError = false;
            try
            {
                // Script errors are shown only while the current page contains the one-time-code
                // marker; if reading DocumentText throws, they stay suppressed.
                _authPortalView.Browser.ScriptErrorsSuppressed =
                    !(_authPortalView.Browser.DocumentText?.Contains("auth-mfa-otpcode") == true);
            }
            catch (Exception)
            {
                _authPortalView.Browser.ScriptErrorsSuppressed = true;
            }
            // Cancelling keeps the redirect target from loading; the token has already completed
            // ShowAuthPortal's wait.
            if (CheckForTokenInRedirection(e.Url))
            {
                e.Cancel = true;
                return;
            }

            if (_retailPages.Any(endPoint => e.Url.ToString().ToLowerInvariant() == endPoint))
            {
                e.Cancel = true;
                NavigateToAuthPortalUri();
                return;
            }

            // A substring test, so any URL containing the endpoint, including deeper paths and
            // queries, is let through.
            if (_authEndPoints.Any(endPoint =>
                e.Url.ToString().ToLowerInvariant().Contains(endPoint)))
            {
                // Only a navigation that goes ahead is timed: a cancelled one raises no Navigated.
                _timeOutTimer.Start();
                return;
            }
            // Other URLs never load here. Only http and https are handed to the system's default
            // handler; other schemes are dropped.
            e.Cancel = true;
            if (e.Url.Scheme == Uri.UriSchemeHttp || e.Url.Scheme == Uri.UriSchemeHttps)
            {
                Process.Start(e.Url.ToString());
            }
        }

        /// <summary>
        /// Raised on the UI thread: the timer's SynchronizingObject is the browser control.
        /// </summary>
        private void OnTimeOut(object sender, ElapsedEventArgs e)
        {
            // Stops the load, lengthens the next wait and shows the error overlay. The failure
            // metric is sent only while the network detector reports available, so timeouts while
            // offline go uncounted.
            FuelLog.Error("Auth navigation timed out", null);
            _authPortalView.Browser.Stop();
            _timeOutTimer.Interval = _timeOutTimer.Interval * 2;
            _pageNavigationError = true;
            if(_networkDetector.IsAvailable)
            {
                ReportBrowserNavigationAvailabilityMetric(false);
            }
            IsNetworkAvailable = Visibility.Visible;
        }

        /// <summary>
        /// Sends 1 for success and 0 for failure under the auth-window source.
        /// </summary>
        private void ReportBrowserNavigationAvailabilityMetric(bool success)
        {
            _metrics.AddAvailabilityValue(
                MetricStrings.SOURCE_AuthWindow,
                MetricStrings.METRIC_BrowserNavigateAvailability,
                success ? 1 : 0,
                null, //service name
                null, //operation name
                300);
        }

        /// <summary>
        /// Returns false and reports a failed metric when building the URI or navigating throws,
        /// for example on a malformed FullUrl.
        /// </summary>
        private bool NavigateToAuthPortalUri()
        {
            var success = true;
            try
            {
                _authPortalView.Browser.Navigate(new Uri(_authPortalUrl.FullUrl));
            }
            catch (Exception ex)
            {
                success = false;
                FuelLog.Error(ex, "Unable to navigate to auth portal url", new
                {
                    authPortalUrl = _authPortalUrl?.FullUrl,
                });
                ReportBrowserNavigationAvailabilityMetric(false);
            }

            return success;
        }

        /// <summary>
        /// Stops the pending timeout and reports success unless an error or timeout flagged this
        /// load. It then lifts the loading panel, reapplies the zoom and also looks for a token in
        /// the final URL.
        /// </summary>
        private void OnFrameLoadEnd(object sender, WebBrowserNavigatedEventArgs e)
        {
            _timeOutTimer.Stop();
            ReportBrowserNavigationAvailabilityMetric(!_pageNavigationError);
            IsLoadingAvailable = Visibility.Collapsed;
            AdjustZoomToDPI();
            CheckForTokenInRedirection(e.Url);
        }

        /// <summary>
        /// Returns true when the token parameter is present and non-empty. With key as the token
        /// parameter's name, a query of ?a=1&amp;key=abc yields abc.
        /// </summary>
        bool CheckForTokenInRedirection(Uri uri)
        {
            // Only the query is parsed, so the parameter is found wherever it stands in it.
            var qs = HttpUtility.ParseQueryString(uri.Query);
            var accessToken = qs.Get(Constants.AuthTokenParamKey);
            if (!string.IsNullOrEmpty(accessToken))
            {
                _authTokenReceived.TrySetResult(accessToken);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resets the panels to loading, sets the fraud-metadata cookie for the portal URI and
        /// navigates; a cookie failure is only logged and loading still goes on.
        /// </summary>
        private void LoadAuthPortal()
        {
            // prevent LoadAuthPortal from being called multiple times concurrently
            if (Interlocked.Exchange(ref isLoaded, 1) == 0)
            {
                {
                    IsBackButtonVisible = Visibility.Hidden;
                    IsNetworkAvailable = Visibility.Collapsed;
                    IsLoadingAvailable = Visibility.Visible;

                    var authPortalCookie = _fraudMetadata.GetCookie();
                    var authPortalUri = new Uri(_authPortalUrl.FullUrl);
                    try
                    {
                        Application.SetCookie(authPortalUri, authPortalCookie.CreateCookieString());
                    }
                    catch (Exception ex)
                    {
                        FuelLog.Warn(ex, "Unable to set auth cookie", null);
                    }

                    // Invoke runs the navigation synchronously on the window's thread, whichever
                    // thread called LoadAuthPortal.
                    Dispatcher.Invoke<bool>(() =>
                    {
                        NavigateToAuthPortalUri();
                        return true;
                    });
                }
            }
        }

        /// <summary>
        /// Forces a fresh connectivity check, then reopens the load gate before loading again.
        /// </summary>
        private async void RetryAuthPortal()
        {
            var networkAvailable = await _networkDetector.CheckAvailabilityAsync(true);

            if (networkAvailable)
            {
                isLoaded = 0;
                LoadAuthPortal();
            }
            else
            {
                IsNetworkAvailable = Visibility.Visible;
            }
        }

        /// <summary>
        /// Logs and counts the close, then ends the whole application whenever one exists.
        /// </summary>
        private void OnAuthPortalWindowClosed(object sender, EventArgs e)
        {
            if (Application.Current != null)
            {
                FuelLog.Info("Auth Portal window closed", null);

                _metrics.AddCounter(
                   MetricStrings.SOURCE_AuthWindow,
                   MetricStrings.METRIC_AuthPortalLoginPanelClosed,
                   null, //service name
                   null);// operation name 
                Application.Current?.Shutdown();
            }
        }

        private void OnRetryButton(object sender, EventArgs e)
        {
            RetryAuthPortal();
        }

        private void OnBackButton(object sender, EventArgs e)
        {
            LoadAuthPortal();
        }

        /// <summary>
        /// Coming back online reloads through the gate; going offline only raises the error overlay
        /// and leaves the page as it is.
        /// </summary>
        private void OnNetworkAvailabilityChanged(NetworkAvailabilityEventArgs e)
        {
            if (e.IsAvailable)
            {
                LoadAuthPortal();
            }
            else
            {
                IsNetworkAvailable = Visibility.Visible;
            }
        }

        /// <summary>
        /// A device transform scale of 1.5 gives a DpiValue of 144. A negative Top is clamped so
        /// the window's top edge stays on screen.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            var presentationSource = PresentationSource.FromVisual(this);
            if (presentationSource != null && presentationSource.CompositionTarget != null)
            {
                DpiValue = StandardDpiValue * presentationSource.CompositionTarget.TransformToDevice.M11;
            }

            if (Top < 0)
            {
                Top = 0;
            }
        }

        private const float StandardDpiValue = 96.0f;

        #endregion
    }
}
