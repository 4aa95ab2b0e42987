// Stand-in for the launcher's Amazon.Fuel.* libraries: console logging, console metrics, the user
// profile contract and the metric names.
using System;

namespace Amazon.Fuel.Logging
{
    public static class FuelLog
    {
        public static void Info(string message, object data = null)
        {
            Console.WriteLine("Info: {0} {1}", message, data);
        }

        public static void Warn(Exception ex, string message, object data = null)
        {
            Console.WriteLine("Warn: {0} {1} {2}", message, data, ex);
        }

        public static void Error(Exception ex, string message, object data = null)
        {
            Console.WriteLine("Error: {0} {1} {2}", message, data, ex);
        }

        public static void Error(string message, object data)
        {
            Console.WriteLine("Error: {0} {1}", message, data);
        }
    }
}

namespace Amazon.Fuel.Common.Contracts
{
    public interface IMetricsPlugin
    {
        void AddCounter(string source, string metric, string serviceName = null, string operationName = null);

        void AddAvailabilityValue(string source, string metric, int value, string serviceName = null, string operationName = null, int periodInSeconds = 0);

        void AddDiscreteValue(string source, string metric, int value, string serviceName, string operationName);
    }

    public class AmazonUserProfile
    {
        public string Email { get; set; }
        public string Name { get; set; }
        public string PostalCode { get; set; }
        public string UserId { get; set; }
        public string MobileNumber { get; set; }
    }
}

namespace Amazon.Fuel.Plugin.Metrics
{
    using Amazon.Fuel.Common.Contracts;

    public class MetricsPlugin : IMetricsPlugin
    {
        public MetricsPlugin(string appId, DateTime startTime, string appName)
        {
        }

        public void AddCounter(string source, string metric, string serviceName = null, string operationName = null)
        {
            Write(source, metric, 1);
        }

        public void AddAvailabilityValue(string source, string metric, int value, string serviceName = null, string operationName = null, int periodInSeconds = 0)
        {
            Write(source, metric, value);
        }

        public void AddDiscreteValue(string source, string metric, int value, string serviceName, string operationName)
        {
            Write(source, metric, value);
        }

        private static void Write(string source, string metric, int value)
        {
            Console.WriteLine("Metric {0}.{1}: {2}", source, metric, value);
        }
    }
}

namespace Amazon.Fuel.Common.Resources
{
    public static class MetricStrings
    {
        public const string SOURCE_AuthWindow = "AuthWindow";
        public const string METRIC_BrowserNotSupported = "BrowserNotSupported";
        public const string METRIC_BrowserAvailability = "BrowserAvailability";
        public const string METRIC_BrowserNavigateAvailability = "BrowserNavigateAvailability";
        public const string METRIC_AuthPortalLoginPanelClosed = "AuthPortalLoginPanelClosed";
    }
}
