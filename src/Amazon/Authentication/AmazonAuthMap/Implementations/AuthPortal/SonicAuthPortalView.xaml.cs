/*
 * Hosts a WinForms WebBrowser2 inside a WPF user control for the auth portal and reports whether
 * the browser could be created. The constructor configures the browser, wraps it in a
 * WindowsFormsHost and adds it to the Main panel. On failure it records a zero availability value,
 * plus a counter for NotSupportedException, then logs and rethrows. On success it records one.
 */
using System;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

using Amazon.Fuel.Common.Contracts;
using Amazon.Fuel.Common.Resources;
using Amazon.Fuel.Logging;

using SonicWebBrowserExtension;

namespace Sonic.Amazon.Authentication.AmazonAuthMap.Implementations.AuthPortal
{
    public partial class SonicAuthPortalView : UserControl
    {
        public WebBrowser2 Browser;
        private IMetricsPlugin _metrics;

        public SonicAuthPortalView(IMetricsPlugin metricsPlugin)
        {
            _metrics = metricsPlugin;

            try
            {
                FuelLog.Info("Initializing auth web browser");
                InitializeComponent();

                var container = new WindowsFormsHost();
                Browser = new WebBrowser2();

                // Script error dialogs, the context menu and drag-and-drop are all turned off, so
                // page content cannot raise pop-ups or receive dropped files.
                Browser.ScriptErrorsSuppressed = true;
                Browser.IsWebBrowserContextMenuEnabled = false;
                Browser.AllowWebBrowserDrop = false;
                this.VisualBitmapScalingMode = System.Windows.Media.BitmapScalingMode.HighQuality;
                this.AllowDrop = false;

                container.Child = Browser;
                // Even that `Browser` is defined as a member of this class and passed to the auth portal window later,
                // this step is still needed to bring this webBrowser visible on this usercontrol.

                Main.Children.Add(container);
            }
            catch (Exception e)
            {
                if (e is NotSupportedException)
                {
                    _metrics.AddCounter(MetricStrings.SOURCE_AuthWindow, MetricStrings.METRIC_BrowserNotSupported);
                }
                _metrics.AddAvailabilityValue(MetricStrings.SOURCE_AuthWindow, MetricStrings.METRIC_BrowserAvailability, 0);
                FuelLog.Error(e, "Unable to initialize web browser");
                // Rethrowing keeps the original stack, so the caller sees why the view could not
                // be built.
                throw;
            }
            // The version is read in its own try block, so a failure there only logs a warning and
            // the browser is still counted as available.
            try
            {
                FuelLog.Info("Browser initialized", new { Browser.Version });
            }
            catch (Exception ex)
            {
                FuelLog.Warn(ex, "Unable to retrieve browser version");
            }
            _metrics.AddAvailabilityValue(MetricStrings.SOURCE_AuthWindow, MetricStrings.METRIC_BrowserAvailability, 1);
        }
    }
}
