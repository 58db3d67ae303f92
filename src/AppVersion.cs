using System;
using System.Globalization;

namespace VelneNo
{
    internal static class AppVersion
    {
        public static string Display
        {
            get
            {
                Version v = typeof(AppVersion).Assembly.GetName().Version;
                return v == null ? "neznámá" : string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", v.Major, v.Minor, v.Build);
            }
        }
    }
}
