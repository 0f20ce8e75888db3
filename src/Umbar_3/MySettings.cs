/*
 * Holds the user's settings in one shared MySettingsClass instance and stores it as JSON in
 * Settings.json, in a subfolder of the roaming application data folder named after the assembly.
 * Save serializes the whole object, encrypts it with Settings.Access_Hash and writes it. Load
 * reads the file, decrypts it with Security.GetHash() and reads the content as plain JSON when
 * decryption gives nothing. Both call SetRoot first, because it fills the file path they use. Most
 * properties raise PropertyChanged only when the new value differs, so views can bind to them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Umbar_3.Classes;
using Umbar_3.Classes.Cipher;
using Umbar_3.Windows;

namespace Umbar_3
{
    /// <summary>
    /// One 1C login and password pair with IsActive stored next to it; instances live in
    /// Credentials_1C_Collection.
    /// </summary>
    public class Credentials_1C_Class
    {
        public bool IsActive { get; set; }
        public string? Login_1C { get; set; }
        public string? Password_1C { get; set; }
    }

    public class MySettingsClass : INotifyPropertyChanged
    {
        public string PathUpdatesClosedCircle = @"\\updates-host.example\Umbar\";
        /// <summary>
        /// Addresses of the outside servers, public fields like the one above, so the settings
        /// file can point them elsewhere.
        /// </summary>
        public string LinkNSDOpenedCircle = "https://sd-opened.example/";
        public string LinkNSDClosedCircle = "https://sd-closed.example/";
        public string LinkServiceManager = "https://buh2012.budget.gov.ru/buh2012/sm";
        public string LinkEmployeesBase = "https://buh2012.budget.gov.ru/buh2012/zkgu/415";
        public string LinkRUNBP = "https://budget.gov.ru/epbs/registry/ubpandnubp";
        public string LinkWeather = "https://api.openweathermap.org/data/2.5/weather";
        public string LinkCalendar = "https://isdayoff.ru/api/getdata";
        public CircleType CircleType;
        public string? ActiveСertificateSN { get; set; }
        public string? Login_NSD { get; set; }
        public string? Password_NSD { get; set; }
        /// <summary>
        /// Saved with the other settings, but Load sets it to null after reading, so a saved token
        /// is never restored.
        /// </summary>
        public string? AccessToken_NSD { get; set; }
        /// <summary>
        /// Json.NET does not serialize private properties by default, so the collection reaches the
        /// file only through the public property below.
        /// </summary>
        private ObservableCollection<Credentials_1C_Class>? _Credentials_1C_Collection { get; set; }

        public ObservableCollection<Credentials_1C_Class>? Credentials_1C_Collection
        {
            get { return _Credentials_1C_Collection; }
            set
            {
                // This compares references: assigning the same collection again raises nothing,
                // and adding or removing items is reported only by the collection's own events.
                if (value != _Credentials_1C_Collection)
                {
                    _Credentials_1C_Collection = value;
                    NotifyPropertyChanged(nameof(Credentials_1C_Collection));
                }
            }
        }

        /// <summary>
        /// Save uses this as the encryption key, and while it is null or empty Save writes nothing.
        /// </summary>
        public string? Access_Hash { get; set; }
        private bool _WorkOn1CWithAccount { get; set; }
        public bool WorkOn1CWithCredentials
        {
            get { return _WorkOn1CWithAccount; }
            set
            {
                if (value != _WorkOn1CWithAccount)
                {
                    _WorkOn1CWithAccount = value;
                    NotifyPropertyChanged(nameof(WorkOn1CWithCredentials));
                }
            }
        }
        private bool _IsSpecialist { get; set; }
        public bool IsSpecialist
        {
            get { return _IsSpecialist; }
            set
            {
                if (value != _IsSpecialist)
                {
                    _IsSpecialist = value;
                    NotifyPropertyChanged(nameof(IsSpecialist));
                }
            }
        }

        private bool _IsControlSM { get; set; } = false;
        public bool IsControlSM
        {
            get { return _IsControlSM; }
            set
            {
                if (value != _IsControlSM)
                {
                    _IsControlSM = value;
                    NotifyPropertyChanged(nameof(IsControlSM));
                }
            }
        }

        private bool _IsHaveAccesToCOKRBase;
        public bool IsHaveAccesToCOKRBase
        {
            get { return _IsHaveAccesToCOKRBase; }
            set
            {
                if (value != _IsHaveAccesToCOKRBase)
                {
                    _IsHaveAccesToCOKRBase = value;
                    NotifyPropertyChanged(nameof(IsHaveAccesToCOKRBase));
                }
            }
        }

        private bool _IsHaveAccesToZKGUBases;
        public bool IsHaveAccesToZKGUBases
        {
            get { return _IsHaveAccesToZKGUBases; }
            set
            {
                if (value != _IsHaveAccesToZKGUBases)
                {
                    _IsHaveAccesToZKGUBases = value;
                    NotifyPropertyChanged(nameof(IsHaveAccesToZKGUBases));
                }
            }
        }

        private bool _UseThinClient = false;
        public bool UseThinClient
        {
            get { return _UseThinClient; }
            set
            {
                if (value != _UseThinClient)
                {
                    _UseThinClient = value;
                    NotifyPropertyChanged(nameof(UseThinClient));
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class MySettings
    {
        /// <summary>
        /// SetRoot sets this to the settings folder path; it stays empty until Save or Load has
        /// run.
        /// </summary>
        public static string RoamingFolder = "";

        private static string path = "";
        /// <summary>
        /// Starts with default values and Load replaces it as a whole. Objects that still hold the
        /// old instance keep it. Load runs in App's constructor, before any window is created.
        /// </summary>
        public static MySettingsClass Settings = new MySettingsClass();

        public static Task Save()
        {
            SetRoot();

            // Serializes the full settings object, public fields included, and encrypts it with
            // Access_Hash before any check.
            var _plaintext = Classes.Cipher.StringCipher.Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(Settings), Settings.Access_Hash);

            // If either value is empty the method returns without writing or reporting anything,
            // and any earlier file stays unchanged.
            if (!string.IsNullOrEmpty(Settings.Access_Hash) && !string.IsNullOrEmpty(_plaintext))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(_plaintext);
                File.WriteAllBytes(path, bytes);
                System.Console.WriteLine($"Settings saved to: {path}");
            }

            return Task.CompletedTask;
        }

        public static void Load()
        {
            SetRoot();

            System.Console.WriteLine($"Trying opening settings from: {path}");

            if (File.Exists(path))
            {
                byte[] bytes = File.ReadAllBytes(path);
                string _content = Encoding.UTF8.GetString(bytes);

                if (_content != null && _content.Length > 0)
                {
                    var hash = Security.GetHash();
                    // When no key is available the file content is not used at all, even if it
                    // holds plain JSON.
                    if (hash != null)
                    {
                        var _decryptContent = Classes.Cipher.StringCipher.Decrypt(_content, hash);

                        // An empty decryption result sends the raw content to the plain JSON
                        // branch below, so an unencrypted settings file can still be read.
                        if (!string.IsNullOrEmpty(_decryptContent))
                        {
                            // A parse failure, or a null result from DeserializeObject, is
                            // swallowed here and the current Settings stay as they were.
                            try
                            {
                                MySettingsClass deserealize = JsonConvert.DeserializeObject<MySettingsClass>(_decryptContent);
                                deserealize.AccessToken_NSD = null; //не сохраняем принудительно
                                Settings = deserealize;
                            }
                            catch { }
                        }
                        else
                        {
                            try
                            {
                                MySettingsClass deserealize = JsonConvert.DeserializeObject<MySettingsClass>(_content);
                                deserealize.AccessToken_NSD = null; //не сохраняем принудительно
                                Settings = deserealize;
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        private static void SetRoot()
        {
            // Example: for an assembly named Umbar_3 this is the roaming ApplicationData folder
            // followed by \Umbar_3, and the file is Settings.json inside it.
            string rootPath = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\\{Assembly.GetExecutingAssembly().GetName().Name}";

            RoamingFolder = rootPath;

            if (!Directory.Exists(rootPath))
            {
                // The folder is created before the path is used, so Save can write the file on the
                // first run.
                Directory.CreateDirectory(rootPath);
            }
            path = $"{rootPath}\\Settings.json";
        }
    }
}
