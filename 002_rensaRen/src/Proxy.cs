/*
 * Chooses the web proxy for outgoing requests. When WinINet reports that the connection goes
 * through a proxy, GetWebProxy builds one from the address, port and credentials stored in the
 * registry if UseProxySettings is true. Otherwise it returns the system proxy with the default
 * network credentials. When WinINet reports no proxy, it returns null.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace rensaRen
{
    public static class Proxy
    {
        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        private static extern bool InternetGetConnectedState(ref InternetConnectionState_e lpdwFlags, int dwReserved);
        private const string UseProxySettingsName = "UseProxySettings";
        private const string ProxySettingsLogin = "ProxySettingsLogin";
        private const string ProxySettingsPassword = "ProxySettingsPassword";
        private const string ProxySettingsAdress = "ProxySettingsAdress";
        private const string ProxySettingsPort = "ProxySettingsPort";

        public static IWebProxy GetWebProxy()
        {
            var isConnected = IsConnectingThroughProxy();
            if (isConnected)
            {
                if (UseProxySettings)
                {
                    var webproxy = new WebProxy();

                    var proxyAddress = RegistryUtils.GetValue(ProxySettingsAdress);
                    string adress = (proxyAddress.Contains("://") ? "" : "http://") + proxyAddress + ":" + RegistryUtils.GetValue(ProxySettingsPort);
                    // An empty stored address makes the method return null even though WinINet
                    // reported a proxy.
                    if (!string.IsNullOrEmpty(proxyAddress))
                    {
                        webproxy.Address = new Uri(adress);
                        // Requests to local addresses skip the proxy.
                        webproxy.BypassProxyOnLocal = true;

                        var login = RegistryUtils.GetValue(ProxySettingsLogin);
                        var password = RegistryUtils.GetValue(ProxySettingsPassword);

                        // Если значения имени пользователя не пустые - мы используем указанные учетки
                        if (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(password))
                        {
                            // Used only when both login and password are non-empty; otherwise the
                            // current Windows credentials are sent.
                            var userCred = new NetworkCredential(login, password);
                            webproxy.Credentials = userCred;
                        }
                        else
                        {
                            webproxy.UseDefaultCredentials = true;
                        }
                    }
                    else
                    {
                        return null;
                    }
                    return webproxy;
                }

                // Without the user's own setting, the system-configured proxy is used with the
                // logged-on user's network credentials.
                var wp = WebRequest.GetSystemWebProxy();
                wp.Credentials = CredentialCache.DefaultNetworkCredentials;
                return wp;
            }

            return null;
        }

        public static bool UseProxySettings
        {
            get
            {
                // Any value that bool.TryParse does not read as true counts as false.
                return bool.TryParse(RegistryUtils.GetValue(UseProxySettingsName), out var v) && v;
            }
        }

        public static bool IsConnectingThroughProxy()
        {
            // Starts at zero so the result means no proxy if the call writes no flags; the call's
            // return value is not checked.
            var code = (InternetConnectionState_e)0;
            InternetGetConnectedState(ref code, 0);

            return (code & InternetConnectionState_e.INTERNET_CONNECTION_PROXY) != 0;
        }

        /// <summary>
        /// WinINet combines these bits; for example, a LAN connection through a proxy gives 2 | 4 =
        /// 6, which passes the proxy test.
        /// </summary>
        [Flags]
        internal enum InternetConnectionState_e
        {
            INTERNET_CONNECTION_MODEM = 1,
            INTERNET_CONNECTION_LAN = 2,
            INTERNET_CONNECTION_PROXY = 4,
            INTERNET_RAS_INSTALLED = 16,
            INTERNET_CONNECTION_OFFLINE = 32,
            INTERNET_CONNECTION_CONFIGURED = 64
        }
    }
}
