// Stand-in for the launcher's Curse.Logging and Curse.Radium.Utilities libraries: console logging and
// the user's locale.
using System;
using System.Globalization;

namespace Curse.Logging
{
    public class LogCategory
    {
        private readonly string _name;

        public LogCategory(string name)
        {
            _name = name;
        }

        public void Info(string message)
        {
            Console.WriteLine("[{0}] Info: {1}", _name, message);
        }

        public void Error(Exception ex, string message)
        {
            Console.WriteLine("[{0}] Error: {1} {2}", _name, message, ex);
        }
    }
}

namespace Curse.Radium.Utilities
{
    public static class LocalizeHelper
    {
        public static CultureInfo GetLocale()
        {
            var culture = CultureInfo.CurrentUICulture;
            return culture.Equals(CultureInfo.InvariantCulture) ? new CultureInfo("en-US") : culture;
        }
    }
}
