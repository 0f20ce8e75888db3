/*
 * Auth creates a fresh HttpClient with a cookie container and signs in either with a Basic header
 * from the active login or with the settings' client certificate. It maps the outcome to
 * AuthReturnCode. The session cookie then rides on every Call, which sends one GET or POST to the
 * base address plus a path, optionally carrying a single JSON value, and returns the props of the
 * answer. The getters and setters wrap Call and read the first value as a bool. Call returns null
 * until Auth has created a client, and Logout drops it again.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Umbar_3.Classes
{
    /// <summary>
    /// Client of a 1C:Enterprise base over HTTP(S). Auth opens a session (a cookie kept by this
    /// instance); the other calls read or change the base in that session. Every answer is a
    /// PassClasses.OneC.Root whose response.props "#v" carries the values.
    /// </summary>
    public class OneC
    {
        public enum AuthReturnCode
        {
            Success,
            NoCertificate,
            NoCredentials,
            Refused,
            ServerError,
            NoConnection
        }

        public enum ParameterType
        {
            CentralizedPowers,
            QuantitativeAccounting,
            GSMAccounting
        }

        /// <summary>
        /// This is null until Auth reaches the request step; Call refuses to run without it, and
        /// Logout sets it back to null.
        /// </summary>
        private HttpClient client;
        private string link;

        /// <summary>
        /// Signs in with the active 1C login when work under credentials is on (unless
        /// byCertificate), otherwise with the certificate chosen in the settings.
        /// </summary>
        public async Task<AuthReturnCode> Auth(string link, bool byCertificate = false)
        {
            this.link = link.TrimEnd('/');
            // The container keeps the session cookie from the login, and the same client reuses it
            // on every Call.
            HttpClientHandler handler = new HttpClientHandler { CookieContainer = new CookieContainer() };
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, this.link + "/e1cib/login");

            // The first active entry is used; a null collection gives null, which leads to
            // certificate login.
            Credentials_1C_Class credentials = MySettings.Settings.Credentials_1C_Collection?.FirstOrDefault(x => x.IsActive);
            if (!byCertificate && MySettings.Settings.WorkOn1CWithCredentials && credentials != null)
            {
                // This returns before any request, so the client from an earlier Auth is left as
                // it was.
                if (string.IsNullOrEmpty(credentials.Login_1C) || string.IsNullOrEmpty(credentials.Password_1C))
                    return AuthReturnCode.NoCredentials;
                // Basic authentication sends Base64 of "login:password" in UTF-8.
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes($"{credentials.Login_1C}:{credentials.Password_1C}")));
            }
            else
            {
                X509Certificate2 certificate = Certificates.FindBySN(MySettings.Settings.ActiveСertificateSN);
                if (certificate == null)
                    return AuthReturnCode.NoCertificate;
                handler.ClientCertificates.Add(certificate);
            }

            client = new HttpClient(handler);
            try
            {
                HttpResponseMessage response = await client.SendAsync(request);
                // A 401 or 403 gives Refused without logging. Any other failure status is logged
                // as ServerError, and an exception such as a network or TLS error gives
                // NoConnection.
                if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                    return AuthReturnCode.Refused;
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Write(Logger.TypeLogs.Organizations, $"1C {this.link}: {(int)response.StatusCode} {response.ReasonPhrase}");
                    return AuthReturnCode.ServerError;
                }
                return AuthReturnCode.Success;
            }
            catch (Exception ex)
            {
                Logger.Write(Logger.TypeLogs.Organizations, $"1C {this.link}: {ex}");
                return AuthReturnCode.NoConnection;
            }
        }

        public async Task Logout()
        {
            // A failed logout is only logged by Call, and the client is disposed regardless.
            await Call(HttpMethod.Post, "/e1cib/logout");
            client?.Dispose();
            client = null;
        }

        public async Task<bool?> GetWriteModeStatus() => ToBool(await Call(HttpMethod.Get, "/e1cib/data/writemode"));

        public async Task<bool?> SetStateWriteMode(bool state) => ToBool(await Call(HttpMethod.Post, "/e1cib/data/writemode", state.ToString()));

        /// <summary>
        /// The enum name becomes the last path part, for example
        /// "/e1cib/data/accounting/GSMAccounting".
        /// </summary>
        public async Task<bool?> GetAccountingParameters(ParameterType type) => ToBool(await Call(HttpMethod.Get, "/e1cib/data/accounting/" + type));

        public async Task<bool?> SetAccountingParameters(bool state, ParameterType type) => ToBool(await Call(HttpMethod.Post, "/e1cib/data/accounting/" + type, state.ToString()));

        public async Task<string> GetEmployeesXML() => (await Call(HttpMethod.Get, "/e1cib/data/employees"))?.V?.FirstOrDefault();

        /// <summary>
        /// One request in the open session; a value is sent as "#v". Null when there is no
        /// session or the base did not answer with props.
        /// </summary>
        internal async Task<PassClasses.OneC.Props> Call(HttpMethod method, string path, string value = null)
        {
            if (client == null) return null;
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(method, link + path);
                if (value != null)
                {
                    // The value is wrapped as a one-element list under "#v", and members left null
                    // are omitted. A bool sent through the setters arrives as "True" or "False".
                    string json = JsonConvert.SerializeObject(new PassClasses.OneC.Props { V = new() { value } }, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }
                HttpResponseMessage response = await client.SendAsync(request);
                string body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Write(Logger.TypeLogs.Organizations, $"1C {link}{path}: {(int)response.StatusCode} {body}");
                    return null;
                }
                // A body without response or props gives null, just like a failed call.
                return JsonConvert.DeserializeObject<PassClasses.OneC.Root>(body)?.response?.props;
            }
            catch (Exception ex)
            {
                Logger.Write(Logger.TypeLogs.Organizations, $"1C {link}{path}: {ex}");
                return null;
            }
        }

        private static bool? ToBool(PassClasses.OneC.Props props)
        {
            // bool.TryParse ignores case, so "True" or "false" parse. "yes", an empty list or a
            // null props gives null.
            if (bool.TryParse(props?.V?.FirstOrDefault(), out bool result))
                return result;
            return null;
        }
    }
}
