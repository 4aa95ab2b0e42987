using Amazon.Auth.Map.Services.Panda;

namespace Sonic.Amazon.Authentication.AmazonAuthMap.Implementations
{
    /// <summary>
    /// Retry settings for the token service. Delay grows by the factor per retry up to the cap; for
    /// example 1, 1.5, 2.25 seconds, never above 60.
    /// </summary>
    public class SonicPandaSettings : IPandaSettings
    {
        /// <summary>
        /// Base URL for Panda
        /// </summary>
        public string BaseUrl => "https://api.amazon.com";

        /// <summary>
        /// Panda service max backoff in seconds
        /// </summary>
        public int PandaServiceMaxBackOffInSeconds => 60;

        /// <summary>
        /// Panda service backoff factor
        /// </summary>
        public double PandaServiceBackOffFactor => 1.5;

        /// <summary>
        /// Panda service retry max count
        /// </summary>
        public int PandaServiceRetries => 5;

        /// <summary>
        /// Panda network timeout in seconds
        /// </summary>
        public int PandaNetworkTimeoutInSeconds => 1;
    }
}
