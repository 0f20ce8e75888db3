/*
 * Holds the application's settings in one static SettingsClass instance and stores it as JSON in a
 * per-user file encrypted with Windows DPAPI. Load replaces the instance with the file's contents,
 * and Save writes the current instance back. Values changed in MySettings therefore persist only
 * after Save is called.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Umbar_2.classes;

namespace Umbar_2
{
    #region Настройки

    /// <summary>
    /// Json.NET writes every public field and property here. Because deserialization starts from a
    /// new instance, the initializers are the defaults both for a new user and for keys absent from
    /// an older file.
    /// </summary>
    public class SettingsClass
    {
        public bool ПолучатьСписокСвободныхЗадачКоманды = false;
        public string ПутьОбновлениеЗКВС = @"\\fileserver.example\Umbar\";
        public List<string> ПодписиКЗаявке = new List<string>();
        public int ВремяДоИсполненияЗадачиМинуты = 10;
        public bool ПервичныйЗапуск = false;
        public bool AutoCheckedTask = true;
        public bool IsUseGlobalHook = true;
        public responsibleTeams responsibleTeams = responsibleTeams.МРФ_ЦОКР28_Группа_сопровождения_ППО;
        public bool RemoveHTMLTagsFromText = true;
        public bool RemoveLinksFromText = true;
        public bool GetFullDecriptionAndSolutionServiceCall = true;
        public bool GetCommentsServiceCall = true;
        public bool GetInfoAboutIIMs = true;

        public TypeAccess typeaccess;

        /// <summary>
        /// NoAccess sets this to null and saves, which clears the stored access.
        /// </summary>
        public string hash_access { get; set; }
        public string ВыбранныйСертификат { get; set; }
        public HostNSD HostNSD { get; set; }
        public string NSD_Login { get; set; }
        public string NSD_Password { get; set; }

        public string NSD_AccessToken { get; set; }
    }
    public class Settings
    {
        /// <summary>
        /// There is one file per Windows account name, next to the executable, for example
        /// settings_&lt;name&gt;.json in the application folder.
        /// </summary>
        private static string path = AppDomain.CurrentDomain.BaseDirectory + "settings_" + Environment.UserName + ".json";
        public static SettingsClass MySettings = new SettingsClass();
        public static void Save()
        {
            string stringJson = JsonConvert.SerializeObject(Settings.MySettings);
            File.WriteAllBytes(path, Protect(stringJson));
        }
        public static void Load()
        {
            // A missing or empty file keeps the defaults already in MySettings.
            if (File.Exists(path))
            {
                string temp = Unprotect(File.ReadAllBytes(path));
                if (temp != null && temp.Length > 0)
                    Settings.MySettings = JsonConvert.DeserializeObject<SettingsClass>(temp);
            }
        }

        /// <summary>
        /// The file holds the service login, password and token, so it is encrypted for the
        /// current Windows user; a file written before that is read as the plain JSON it holds.
        /// </summary>
        internal static byte[] Protect(string json) => ProtectedData.Protect(Encoding.UTF8.GetBytes(json), null, DataProtectionScope.CurrentUser);
        internal static string Unprotect(byte[] file)
        {
            // ProtectedData throws CryptographicException for bytes that are not a DPAPI blob of
            // this account, including a plain JSON file, and that exception is how the fallback is
            // reached.
            try { return Encoding.UTF8.GetString(ProtectedData.Unprotect(file, null, DataProtectionScope.CurrentUser)); }
            catch (CryptographicException) { return Encoding.UTF8.GetString(file); }
        }
    }
    #endregion
}
