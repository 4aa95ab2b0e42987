/*
 * Turns the system UI locale into a locale the auth portal accepts and exposes it through
 * ILocalization, with a fixed US region. LocaleMap groups the supported locales by two-letter
 * language code. Culture reads the current locale on each access and resolves it against that map,
 * so the result follows locale changes.
 */
using System.Collections.Generic;
using System.Linq;

using Amazon.Auth.Map;

using Curse.Radium.Utilities;

namespace Sonic.Amazon.Authentication.AmazonAuthMap.Implementations.AuthPortal
{
    public static class AuthPortalSupportLocale
    {
        /// <summary>
        /// The first entry of each array is the fallback for an unlisted regional variant of that
        /// language, so the order within each array matters.
        /// </summary>
        public static readonly Dictionary<string, string[]> LocaleMap = new Dictionary<string, string[]>
        {
            { "cs", new[] { "cs_CZ" } },

            { "de", new[] { "de_DE" } },

            { "en", new[] { "en_AE", "en_SG", "en_AU", "en_CA", "en_GB", "en_IN", "en_US", "en_CN", "en_JP" } },

            { "es", new[] { "es_ES", "es_MX", "es_US", "es_AR", "es_CL", "es_CO" } },

            { "fr", new[] { "fr_CA", "fr_FR" } },

            { "it", new[] { "it_IT" } },

            { "ja", new[] { "ja_JP" } },

            { "ko", new[] { "ko_KR" } },

            { "nl", new[] { "nl_NL" } },

            { "pt", new[] { "pt_BR" } },

            { "ru", new[] { "ru_RU" } },

            { "zh", new[] {"zh_CN", "zh_TW" } },

            { "tr", new[] { "tr_TR" } },
            { "pl", new[] { "pl_PL" } },
            { "ar", new[] { "ar_AE" } },
            { "da", new[] { "da_DK" } },
            { "sv", new[] { "sv_SE" } },
            { "nb", new[] { "nb_NO" } },
            { "hi", new[] { "hi_IN" } },
        };
    }

    public class SonicAuthPortalLocalization : ILocalization
    {
        private readonly string _defaultAuthPortalLocale = "en_US";

        public string Region => "US";
        public string Culture => SystemLocaleToAuthPortalLocale(LocalizeHelper.GetLocale().ToString());

        // Mapping system locale to support locale, sample resolution: en-US => en_US, unsupported variant => first supported locale of the language
        private string SystemLocaleToAuthPortalLocale(string systemLocale)
        {
            // Only the first two characters pick the language: de-AT finds the de entry, is not
            // listed there and yields de_DE, while sv-SE becomes sv_SE. A locale string shorter
            // than two characters makes Substring throw.
            if (AuthPortalSupportLocale.LocaleMap.TryGetValue(systemLocale.Substring(0, 2), out var supportedLocaleList))
            {
                return supportedLocaleList.Contains(systemLocale.Replace('-', '_'))
                    ? systemLocale.Replace('-', '_')
                    : supportedLocaleList[0];
            }
            // A language absent from the map, such as fi-FI, falls back to en_US.
            return _defaultAuthPortalLocale;
        }
    }
}
