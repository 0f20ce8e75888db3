/*
 * Wraps the service desk REST calls over one HttpClient, which carries the active certificate when
 * one is found. Authorization obtains an access key and stores it in the settings. Every later
 * call goes through Url, which appends that key, and through Send, which gets or posts a form,
 * logs failures and deserialises the JSON answer. Catalog lookups, request creation, reading
 * requests with their comments and request operations are all built on Send, so refused or failed
 * calls surface as null or false.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Controls;
using Umbar_3.Pages;
using static Umbar_3.PassClasses.NSD_Classes;

namespace Umbar_3.Classes
{
    /// <summary>
    /// Client of the Naumen Service Desk REST interface (sd/services/rest) with the access key of
    /// the NSD login from the settings; the server is chosen by the circle.
    /// </summary>
    public class NSD
    {
        /// <summary>
        /// These names are written into the path as "portal/{type}/{uuid}", so they are spelled
        /// exactly as the server expects. Renaming one changes the endpoint it calls.
        /// </summary>
        public enum TypeOperationsWithRequest
        {
            close,
            addcomments,
            reopen
        }

        /// <summary>
        /// This is the base address; Url trims a trailing slash from it before adding the REST
        /// path.
        /// </summary>
        public string host_headers;
        private readonly HttpClient client;

        public NSD()
        {
            // A Closed circle selects the closed link, and every other circle value selects the
            // opened one.
            host_headers = MySettings.Settings.CircleType == CircleType.Closed ? MySettings.Settings.LinkNSDClosedCircle : MySettings.Settings.LinkNSDOpenedCircle;
            HttpClientHandler handler = new HttpClientHandler();
            // When no certificate matches the stored serial number, the client is still built, but
            // without a client certificate.
            X509Certificate2 certificate = Certificates.FindBySN(MySettings.Settings.ActiveСertificateSN);
            if (certificate != null) handler.ClientCertificates.Add(certificate);
            client = new HttpClient(handler);
        }

        /// <summary>
        /// True when the server gave an access key (a kept key is reused unless force), false when
        /// it refused, null when no request could be made.
        /// </summary>
        public async Task<bool?> Authorization(bool force = false)
        {
            // A stored key short-circuits the login and the server is not contacted, so a stale
            // key is only replaced when force is true.
            if (!force && !string.IsNullOrEmpty(MySettings.Settings.AccessToken_NSD))
                return true;
            // Missing login data gives null rather than false: no request was made, so there was
            // no refusal.
            if (string.IsNullOrEmpty(MySettings.Settings.Login_NSD) || string.IsNullOrEmpty(MySettings.Settings.Password_NSD))
                return null;
            try
            {
                // The login URL is built without accessKey because no key exists yet.
                HttpResponseMessage response = await client.PostAsync(Url("login", false), new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["login"] = MySettings.Settings.Login_NSD,
                    ["password"] = MySettings.Settings.Password_NSD
                }));
                string key = (await response.Content.ReadAsStringAsync()).Trim();
                // An empty body counts as a refusal even with a success status.
                if (!response.IsSuccessStatusCode || key.Length == 0)
                {
                    Logger.Write(Logger.TypeLogs.CreateRequest, $"NSD login: {(int)response.StatusCode} {key}");
                    return false;
                }
                // Url reads this settings value on every later call, so every request from this
                // point carries the new key.
                MySettings.Settings.AccessToken_NSD = key;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Write(Logger.TypeLogs.CreateRequest, $"NSD login {host_headers}: {ex}");
                return null;
            }
        }

        public async Task<string> GetInfoAboutUser()
        {
            User.Rootobject user = await Get<User.Rootobject>("current-user");
            if (user == null) return null;
            // A null team list is treated as empty, so the last line then reads an empty list of
            // teams.
            return $"ФИО: {user.title}\nЛогин: {user.login}\nДолжность: {user.post}\nE-mail: {user.EMAILOUT}\n" +
                $"Команды: {string.Join(", ", (user.teams ?? new User.Team[0]).Select(x => x.title))}";
        }

        /// <summary>
        /// uuid -> title for one level of the chain Service, Route (service), Catalog (service,
        /// route), Component (service, route, catalog); null on failure.
        /// </summary>
        public async Task<Dictionary<string, string>> GetCatalogsComponent(string tag, params string[] keys)
        {
            // Zip pairs the parameter names with the keys and stops at the shorter sequence. With
            // keys ("s", "r") this gives "service=s&route=r". A fourth key is dropped, and every
            // value is URL-escaped.
            string query = string.Join("&", new[] { "service", "route", "catalog" }.Zip(keys, (name, key) => $"{name}={Uri.EscapeDataString(key)}"));
            switch (tag)
            {
                case "Service":
                    // Services need no parent, so the query built above is not used here.
                    return (await Get<List<Catalog.Root>>("portal/services"))?.ToDictionary(x => x.uuid, x => x.title);
                case "Route":
                    // A null answer or a missing routes list gives null. A duplicate uuid makes
                    // ToDictionary throw to the caller, because this conversion is outside Send's
                    // try.
                    return (await Get<CataloglistRoutesByService.Root>("portal/routes?" + query))?.routes?.ToDictionary(x => x.uuid, x => x.title);
                case "Catalog":
                    return (await Get<List<Catalog.Root>>("portal/catalogs?" + query))?.ToDictionary(x => x.uuid, x => x.title);
                case "Component":
                    return (await Get<CatalogProps.Root>("portal/components?" + query))?.components?.ToDictionary(x => x.uuid, x => x.title);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates one request where its area sends it; the key of the result is the number the
        /// server gave, null on failure.
        /// </summary>
        public async Task<KeyValuePair<string, CreateRequestClass>?> CreateRequest(CreateRequestClass content)
        {
            // own stays null unless an organisation is set. An Other request without an
            // organisation therefore sends empty catalog fields.
            NSD_Catalog catalog, own = null;
            Organizations.OrganizationClass org = null;
            if (content.Organization != null) ReadOrganization(content, out own, out org);
            switch (content.area)
            {
                case AreaTypeRequest.OneC_BGU:
                    // Each area has fixed identifiers; no component is set here, so the component
                    // field goes out empty.
                    catalog = new NSD_Catalog { service = "service$121300441", catalog = "catalogs$121388842", route = "service$121387541" };
                    break;
                case AreaTypeRequest.OneC_ZKGU:
                    catalog = new NSD_Catalog { service = "service$121300441", catalog = "catalogs$121388898", route = "service$121387549" };
                    break;
                case AreaTypeRequest.Other:
                    catalog = own;
                    break;
                case AreaTypeRequest.MRF28_IS:
                    catalog = new NSD_Catalog { service = "service$219073901", catalog = "catalogs$219083150", route = "service$219073923" };
                    break;
                case AreaTypeRequest.MRF28_TSU:
                    catalog = new NSD_Catalog { service = "service$219073901", catalog = "catalogs$219083150", route = "service$219073924" };
                    break;
                // Every area not listed above falls through to this route.
                default:
                    catalog = new NSD_Catalog { service = "service$219073901", catalog = "catalogs$219083150", route = "service$219073922" };
                    break;
            }
            // The form is built inside the factory, which Send calls within its try. An unreadable
            // attachment is therefore logged there and gives null instead of throwing.
            Dictionary<string, string> created = await Send<Dictionary<string, string>>("create-m2m/serviceCall", () =>
            {
                MultipartFormDataContent form = Form(content.Attachments, content.Description);
                form.Add(new StringContent(catalog?.service ?? ""), "service");
                form.Add(new StringContent(catalog?.route ?? ""), "route");
                form.Add(new StringContent(catalog?.catalog ?? ""), "catalog");
                form.Add(new StringContent(catalog?.component ?? ""), "component");
                form.Add(new StringContent(org?.ShortName ?? ""), "organization");
                // With no organisation both fields are sent empty; otherwise the details are the
                // full name plus a line of INN, KPP and OGRN.
                form.Add(new StringContent(org == null ? "" : $"{org.FullName}\nИНН {org.INN}, КПП {org.KPP}, ОГРН {org.OGRN}"), "organizationDetails");
                return form;
            });
            // A successful answer without a "number" entry is still treated as failure.
            if (created == null || !created.TryGetValue("number", out string number))
                return null;
            return new KeyValuePair<string, CreateRequestClass>(number, content);
        }

        /// <summary>
        /// The page's organisation row, read apart so that a request without one loads no WPF type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReadOrganization(CreateRequestClass content, out NSD_Catalog catalog, out Organizations.OrganizationClass org)
        {
            catalog = content.Organization.Catalog;
            org = content.Organization.Key;
        }

        public async Task<List<MyRequest.Root>> GetMyRequest(ProgressBar pb)
        {
            // Maximum is set before Value, because WPF coerces Value into the range and would
            // otherwise clip it against the old maximum.
            return await ReadMyRequests((done, total) =>
            {
                pb.Maximum = total;
                pb.Value = done;
            });
        }

        /// <summary>
        /// The user's requests, each with its comments; progress gets (done, total).
        /// </summary>
        internal async Task<List<MyRequest.Root>> ReadMyRequests(Action<int, int> progress)
        {
            List<MyRequest.Root> requests = await Get<List<MyRequest.Root>>("portal/my-requests");
            if (requests == null) return null;
            for (int i = 0; i < requests.Count; i++)
            {
                // Comments are fetched one request at a time. A failed fetch leaves an empty list
                // instead of aborting, and progress is reported after each request.
                requests[i].CustomComments = await Get<List<MyRequestComments.Root>>("portal/comments/" + requests[i].uuid) ?? new();
                progress(i + 1, requests.Count);
            }
            return requests;
        }

        /// <summary>
        /// Saves the file under the temp folder and gives its path; null on failure.
        /// </summary>
        public async Task<string> DownloadFile(string uuid, string title)
        {
            try
            {
                HttpResponseMessage response = await client.GetAsync(Url("get-file/" + uuid));
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Write(Logger.TypeLogs.CreateRequest, $"NSD get-file/{uuid}: {(int)response.StatusCode}");
                    return null;
                }
                // Each file gets its own temp folder named after its uuid, with '$' replaced, so
                // equal titles from different files do not collide. GetFileName strips any
                // directory part from the title.
                string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Umbar", uuid.Replace('$', '_'))).FullName;
                string path = Path.Combine(folder, Path.GetFileName(title));
                // An existing file at the same path is overwritten.
                File.WriteAllBytes(path, await response.Content.ReadAsByteArrayAsync());
                return path;
            }
            catch (Exception ex)
            {
                Logger.Write(Logger.TypeLogs.CreateRequest, $"NSD get-file/{uuid}: {ex}");
                return null;
            }
        }

        public async Task<bool> OperationsWithRequest(string uuid, TypeOperationsWithRequest type, List<AttachmentsClass> attachments = null, string text = null)
        {
            // The answer is deserialised as object. An empty or "null" body gives null, so such an
            // operation is reported as false even with a success status.
            return await Send<object>($"portal/{type}/{uuid}", () => Form(attachments, text)) != null;
        }

        private MultipartFormDataContent Form(List<AttachmentsClass> attachments, string text)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent(text ?? ""), "text");
            // With no attachments only the text part is sent. Each file is read fully into memory
            // and added under the field "files" with its own name.
            foreach (AttachmentsClass file in attachments ?? new List<AttachmentsClass>())
            {
                form.Add(new ByteArrayContent(File.ReadAllBytes(file.path)), "files", file.name);
            }
            return form;
        }

        private string Url(string path, bool withKey = true)
        {
            string url = host_headers.TrimEnd('/') + "/sd/services/rest/" + path;
            // A query is extended with '&': "portal/routes?service=s" becomes
            // "...?service=s&accessKey=k", while "current-user" gets "?accessKey=k". A null key is
            // sent as empty.
            return withKey ? url + (path.Contains("?") ? "&" : "?") + "accessKey=" + Uri.EscapeDataString(MySettings.Settings.AccessToken_NSD ?? "") : url;
        }

        private Task<T> Get<T>(string path) where T : class => Send<T>(path, null);

        /// <summary>
        /// GET without content, POST with it; the JSON answer as T, null on any failure.
        /// </summary>
        private async Task<T> Send<T>(string path, Func<HttpContent> content) where T : class
        {
            try
            {
                // The factory is invoked only when posting, so each call builds a fresh content
                // object.
                HttpResponseMessage response = content == null ? await client.GetAsync(Url(path)) : await client.PostAsync(Url(path), content());
                string body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Write(Logger.TypeLogs.CreateRequest, $"NSD {path}: {(int)response.StatusCode} {body}");
                    return null;
                }
                return JsonConvert.DeserializeObject<T>(body);
            }
            catch (Exception ex)
            {
                Logger.Write(Logger.TypeLogs.CreateRequest, $"NSD {path}: {ex}");
                return null;
            }
        }
    }
}
