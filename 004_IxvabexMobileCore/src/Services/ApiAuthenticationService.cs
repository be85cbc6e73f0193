/*
 * Builds and caches the HTTP clients used for API calls and holds the encoded credentials.
 * SetAuthentication stores "username:password" Base64-encoded, the HTTP Basic form, or clears it
 * when either part is empty. Both clients come lazily from one factory that sets the environment's
 * base address, gzip/deflate decompression and headers carrying platform, app and OS versions.
 * They differ only in timeout. The factory adds no authorization header; AuthHeaderValue is
 * exposed for callers to use.
 */
using MvvmCross;
using Ixvabex.Mobile.Core.Managers;
using System;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Ixvabex.Mobile.Core.Services
{
    public class ApiAuthenticationService
    {
        private HttpClient _defaultHttpClient;
        private HttpClient _syncHttpClient;

        private IDeviceManager DeviceManager { get; }
        private IAppEnvironment Environment { get; }

        public ApiAuthenticationService()
        {
            DeviceManager = Mvx.IoCProvider.Resolve<IDeviceManager>();
            Environment = Mvx.IoCProvider.Resolve<IAppEnvironment>();
        }

        public string AuthHeaderValue { get; private set; }

        /// <summary>
        /// Bearer token for the PDF downloads; no sign-in sets it, so they fall back to Basic.
        /// </summary>
        public string JwtToken { get; set; }

        /// <summary>
        /// A missing half clears the value instead of encoding something like "user:"; for "a" and
        /// "b" the bytes of "a:b" encode to "YTpi".
        /// </summary>
        public void SetAuthentication(string username, string password)
        {
            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
                ClearAuthentication();
            else
                AuthHeaderValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
        }

        public void ClearAuthentication()
        {
            AuthHeaderValue = null;
        }

        public HttpClient DefaultHttpClient
        {
            get
            {
                // Created once and reused, so later changes to the base URL or device versions
                // never reach an existing client.
                if (_defaultHttpClient == null)
                {
                    _defaultHttpClient = GetHttpClient();
                    // HttpClient rejects Timeout changes after its first request, so it is set
                    // immediately after creation.
                    _defaultHttpClient.Timeout = new TimeSpan(0, 0, 30);
                }

                return _defaultHttpClient;
            }
        }

        public HttpClient SyncHttpClient
        {
            get
            {
                if (_syncHttpClient == null)
                {
                    _syncHttpClient = GetHttpClient();
                    // Ten minutes, twenty times the default client's 30 seconds.
                    _syncHttpClient.Timeout = new TimeSpan(0, 10, 0);
                }

                return _syncHttpClient;
            }
        }

        private HttpClient GetHttpClient()
        {
            HttpClientHandler handler = new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip };
            HttpClient client = new HttpClient(handler) { BaseAddress = new Uri(Environment.ApiBaseUrl) };

            // TryAddWithoutValidation skips header-format checks on these free-form values, which
            // join platform and app version with a space.
            client.DefaultRequestHeaders.TryAddWithoutValidation("IxvabexVersion", $"{DeviceManager.Platform} {DeviceManager.AppVersion}");
            client.DefaultRequestHeaders.TryAddWithoutValidation("DeviceVersion", DeviceManager.OsVersion);

            return client;
        }
    }
}
