/*
 * Reads web API settings from the application's appSettings on every access. Service URIs come
 * from a named key, or from the same key prefixed with local_ when the local setting is exactly
 * true. IgnoreSSLCertErrors is on only when its value is exactly true.
 */
using System;
using System.Configuration;
using System.Linq;

namespace MireVo.Server.Infrastructure.WebApi
{
    /// <summary>
    /// Each service constructor sets one of these values to identify its kind.
    /// </summary>
    public enum ServiceType
    {
        AuthenticationService,
        MobileService,
        InstrumentService
    }

    public static class WebApiConfiguration
    {
        private const String _localPrefix = "local_";
        private const String _authenticationServiceSetting = "AuthenticationServiceUri";
        private const String _mobileServiceSetting = "MobileServiceUri";
        private const String _ignoreSSLErrorsSetting = "IgnoreSSLCertErrors";

        public static Uri AuthenticationServiceBaseUri
        {
            get
            {
                return GetServiceUri(_authenticationServiceSetting);
            }
        }

        public static Uri MobileServiceBaseUri
        {
            get
            {
                return GetServiceUri(_mobileServiceSetting);
            }
        }

        public static bool IgnoreSSLCertErrors
        {
            get
            {
                bool Result = false;
                if (ConfigurationManager.AppSettings.AllKeys.Contains(_ignoreSSLErrorsSetting))
                {
                    // The comparison is case-sensitive, so True or 1 leaves SSL errors unignored.
                    Result = ConfigurationManager.AppSettings[_ignoreSSLErrorsSetting] == "true";
                }
                return Result;

            }
        }


        public static Uri GetServiceUri(String settingName)
        {
            Uri result = null;

            // Example: with local set to true, AuthenticationServiceUri is looked up as
            // local_AuthenticationServiceUri.
            String key = LocalMode() ? _localPrefix + settingName : settingName;

            if (ConfigurationManager.AppSettings.AllKeys.Contains(key))
            {
                // A missing key gives null, while a present but malformed value throws
                // UriFormatException.
                result = new Uri(ConfigurationManager.AppSettings[key]);
            }

            return result;
        }

        public static bool LocalMode()
        {
            bool result = false;
            if (ConfigurationManager.AppSettings.AllKeys.Contains("local"))
            {
                result = ConfigurationManager.AppSettings["local"] == "true";
            }
            return result;
        }
    }
}
