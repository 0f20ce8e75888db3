/*
 * Holds the organisation list in a static observable collection, which ReadCollection loads from
 * and SaveCollection writes to a JSON file in the roaming folder.
 * GetAndWriteCollectionBasesOfOrganizationsFromCloud rebuilds the list from the base rows returned
 * by a OneC session, saves it and updates a settings flag.
 * GetAdditionalInformationAboutOrganizationFromRUNBP then fills each organisation's full name,
 * INN, KPP and OGRN by scraping a search page. It counts its progress on the organisations page.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Umbar_3.Pages;

namespace Umbar_3.Classes
{
    /// <summary>
    /// The organisations served and their 1C bases, kept in organizations.json beside the
    /// settings.
    /// </summary>
    public static class Organizations
    {
        static string JsonName = "organizations.json";
        /// <summary>
        /// This stays null until a file is read or a cloud load succeeds, and both the save and the
        /// RUNBP lookup depend on it.
        /// </summary>
        public static ObservableCollection<OrganizationClass> OrganizationsCollection = null;

        public class OrganizationClass
        {
            public string ShortName { get; set; }
            public string LinkBGUBase { get; set; }
            public string LinkZKGUBase { get; set; }
            public bool IsFavorite { get; set; }
            public string FullName { get; set; }
            public string INN { get; set; }
            public string KPP { get; set; }
            public string OGRN { get; set; }
        }

        public static void ReadCollection()
        {
            // The file is read only once; later calls keep the in-memory collection, and a missing
            // file leaves it null.
            if (OrganizationsCollection == null)
            {
                string path = MySettings.RoamingFolder + @"\" + JsonName;
                if (File.Exists(path))
                {
                    OrganizationsCollection = JsonConvert.DeserializeObject<ObservableCollection<OrganizationClass>>(File.ReadAllText(path));
                }
            }
        }

        public static void SaveCollection()
        {
            // With no collection nothing is written, so an absent list never overwrites the file.
            if (OrganizationsCollection != null)
            {
                File.WriteAllText(MySettings.RoamingFolder + @"\" + JsonName, JsonConvert.SerializeObject(OrganizationsCollection));
            }
        }

        /// <summary>
        /// Reads the bases open to this user from the 1C service manager (rows of name, BGU or
        /// ZKGU, address) and replaces the list with one organisation per name. Favourites are
        /// kept by name.
        /// </summary>
        public static async Task<bool> GetAndWriteCollectionBasesOfOrganizationsFromCloud()
        {
            OneC client = new OneC();
            if (await client.Auth(MySettings.Settings.LinkServiceManager) != OneC.AuthReturnCode.Success)
                return false;
            PassClasses.OneC.Props props = await client.Call(HttpMethod.Get, "/e1cib/data/bases");
            // The session is closed before the result is checked, so it also ends when no rows
            // came back.
            await client.Logout();
            if (props?.v == null)
                return false;

            ObservableCollection<OrganizationClass> collection = new ObservableCollection<OrganizationClass>();
            // Only array rows are used. Index 0 is the name, 1 the kind and 2 the address.
            foreach (JArray row in props.v.OfType<JArray>())
            {
                string name = (string)row[0];
                // Rows are merged by name: ("N", "BGU", a) and ("N", "ZKGU", b) give one
                // organisation with both links.
                OrganizationClass org = collection.FirstOrDefault(x => x.ShortName == name);
                if (org == null)
                {
                    org = new OrganizationClass
                    {
                        ShortName = name,
                        IsFavorite = OrganizationsCollection?.Any(x => x.ShortName == name && x.IsFavorite) == true
                    };
                    collection.Add(org);
                }
                // Kinds other than these two are ignored, and a later row of the same kind
                // overwrites the earlier address.
                if ((string)row[1] == "BGU") org.LinkBGUBase = (string)row[2];
                if ((string)row[1] == "ZKGU") org.LinkZKGUBase = (string)row[2];
            }

            OrganizationsCollection = collection;
            SaveCollection();
            // The flag is true when at least one organisation has a ZKGU link.
            MySettings.Settings.IsHaveAccesToZKGUBases = collection.Any(x => !string.IsNullOrEmpty(x.LinkZKGUBase));
            await MySettings.Save();
            return true;
        }

        /// <summary>
        /// Searches the RUNBP registry for each organisation by its name and fills the details from
        /// the first row of the result table.
        /// </summary>
        public static async Task GetAdditionalInformationAboutOrganizationFromRUNBP()
        {
            // The page's counter is reset here. It is then raised once per organisation, even when
            // that lookup fails, so it ends equal to the list's count.
            OrganizationsPage.RUNBPCompletedClass.Instance.count = 0;
            using (HttpClient client = new HttpClient())
            {
                // ToList iterates over a copy, so changes to the observable collection during the
                // awaits do not break the loop.
                foreach (OrganizationClass org in OrganizationsCollection.ToList())
                {
                    try
                    {
                        HtmlDocument doc = new HtmlDocument();
                        doc.LoadHtml(await client.GetStringAsync($"{MySettings.Settings.LinkRUNBP}?search={Uri.EscapeDataString(org.ShortName)}"));
                        // The first row with at least four cells is taken, which skips header
                        // rows. Without a "result" element, row is null and nothing is filled.
                        HtmlNode row = doc.DocumentNode.GetElementByID("result")?.GetElementsByTagName("tr")
                            .FirstOrDefault(x => x.GetElementsByTagName("td").Count() >= 4);
                        if (row != null)
                        {
                            // Entities such as &amp; are decoded and whitespace is trimmed before
                            // the cells are stored.
                            string[] cells = row.GetElementsByTagName("td").Select(x => HtmlEntity.DeEntitize(x.InnerText).Trim()).ToArray();
                            org.FullName = cells[0];
                            org.INN = cells[1];
                            org.KPP = cells[2];
                            org.OGRN = cells[3];
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(Logger.TypeLogs.Organizations, $"РУНБП {org.ShortName}: {ex}");
                    }
                    // A failed lookup is logged and the loop moves on, and the counter is still
                    // raised for it.
                    OrganizationsPage.RUNBPCompletedClass.Instance.count++;
                }
            }
            // The file is written once, after all organisations have been tried.
            SaveCollection();
        }
    }
}
