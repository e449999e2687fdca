/*
 * Reads IsTestMode from appSettings on each access and returns TestBaseUrl or ProductionBaseUrl
 * accordingly as the site address.
 */
using System.Configuration;

namespace quaterix
{
    public static class AppConfig
    {
        public static bool IsTestMode => bool.Parse(ConfigurationManager.AppSettings["IsTestMode"]!);
        
        public static string BaseUrl => IsTestMode 
            ? ConfigurationManager.AppSettings["TestBaseUrl"]!
            : ConfigurationManager.AppSettings["ProductionBaseUrl"]!;
    }
}
