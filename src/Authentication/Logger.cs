/*
 * Implements the Amazon auth library's logger interface. Messages go to a Curse log category, at
 * error level when an exception accompanies them and info level otherwise. Metric counters are
 * printed to the console and recorded through a metrics plugin.
 */
using Curse.Logging;
using Amazon.Auth.Map;
using Amazon.Fuel.Plugin.Metrics;

namespace Sonic.Authentication
{
    public class Logger : ILogger
    {
        public Logger()
        {
        }

        public void WriteLog(string log, System.Exception ex = null)
        {
            if (ex == null)
            {
                CurseLogger.Info(log);
            }
            else
            {
                CurseLogger.Error(ex, log);
            }
        }

        public void WritePmetMetric(string counterName, long counterValue)
        {
            System.Console.WriteLine(System.String.Format("{0}={1}", counterName, counterValue));
            // The long counter value is narrowed to int before it is recorded.
            Metrics.AddDiscreteValue("AmazonAuth", counterName, (int)counterValue, null, null);
        }

        private LogCategory CurseLogger = new LogCategory("AmazonAuthMap");
        private MetricsPlugin Metrics = new MetricsPlugin("YOUR_METRICS_APP_ID", System.DateTime.UtcNow, "AGSLauncher");
    }
}
