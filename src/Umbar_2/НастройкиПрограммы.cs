/*
 * Keeps one shared static settings object and moves it to and from a per-user file as JSON passed
 * through Settings.Protect and Settings.Unprotect; anything read before loading sees a freshly
 * constructed object.
 */
using System;
using Newtonsoft.Json;
using System.IO;

namespace Umbar_2
{
    public class НастройкиПрограммы
    {
        /// <summary>
        /// Includes the OS user name, so each user of the same install reads and writes a separate
        /// file.
        /// </summary>
        private static string path = AppDomain.CurrentDomain.BaseDirectory + @"settings_" + System.Environment.UserName + @".json";
        public static settings.SettingsClass Настройки = new settings.SettingsClass();

        /// <summary>
        /// Сохранить настройки на диск
        /// </summary>
        public static void СохранитьНастройкиВФайл()
        {
            var serializedParent = JsonConvert.SerializeObject(Настройки);
            File.WriteAllBytes(path, Settings.Protect(serializedParent));
        }

        /// <summary>
        /// Загрузить настройки из файла
        /// </summary>
        public static void ЗагрузитьНастройкиИзФайла()
        {
            // With no file, Настройки keeps whatever it already holds.
            if (File.Exists(path))
            {
                String JSONtxt = Settings.Unprotect(File.ReadAllBytes(path));
                if (JSONtxt != null && JSONtxt.Length > 0)
                {
                    // Replaces the static instance, so references taken earlier still point at the
                    // old object.
                    Настройки = JsonConvert.DeserializeObject<settings.SettingsClass>(JSONtxt);
                }
            }
        }
    }
}
